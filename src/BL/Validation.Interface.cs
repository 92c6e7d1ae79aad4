using Encore.DataContainers;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Validation.Interface
{
    /// <summary>
    /// The business rules of a phone-in compliance interaction.
    /// </summary>
    public interface IPhoneInComplianceValidator
    {
        ValidationResults Validate(PhoneInComplianceInteractionData picd);
    }

    /// <summary>
    /// The business rules of a compliance VIC interaction.
    /// </summary>
    public interface IComplianceVICValidator
    {
        ValidationResults Validate(ComplianceVICInteractionData complianceVICData);
    }
}
