/*
 * Declares a delegate that looks up a setting's value by name and parameters.
 */
using System.Security.Cryptography.X509Certificates;

namespace PrireTia
{
    public delegate object GetParamValueHandler(SettingParamNames paramName, object parameters);

}
