// Stand-in for Microsoft.Practices.EnterpriseLibrary.Validation, which no registry here serves:
// only the members that this project calls.
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
    /// <summary>
    /// The results of a validation; valid when it holds none.
    /// </summary>
    public class ValidationResults
    {
        private readonly List<ValidationResult> _results = new List<ValidationResult>();

        public bool IsValid
        {
            get { return _results.Count == 0; }
        }

        public void AddResult(ValidationResult result)
        {
            _results.Add(result);
        }
    }

    /// <summary>
    /// One failed rule.
    /// </summary>
    public class ValidationResult
    {
        public ValidationResult(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
