/*
 * License state: an IBraviNoLicense, three feature-level flags and the remaining trial days.
 */
namespace Renranex.Lib;
public interface ILicenseAndFeature
{
    IBraviNoLicense License { get; }
    bool IsLite { get;}
    bool IsFeaturesWithSupport { get;}
    bool IsFeaturesOnly { get;}
    int DaysRemainingIfTrial { get;}
}
