/*
 * Declares general delegate types whose names spell out their return and parameter types.
 */
#region USING DIRECTIVES

using System.Windows.Forms;

#endregion

namespace LicenseManagement
{
    public delegate string StringDelegateOfString(string aString);
    public delegate void VoidDelegateOfVoid();
    public delegate void VoidDelegateOfObject(object aObj);
}
