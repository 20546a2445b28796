using System;
using System.Windows.Forms;

namespace LicenseManagement
{
    public class Common
    {
        /// <summary>
        /// The form's title is the caption and the exception message is the text, so aForm must not
        /// be null.
        /// </summary>
        public static void TreatException(Form aForm, Exception aExc, MessageBoxIcon aLevel)
        {
            Assert(aExc != null);
            MessageBox.Show(aForm, aExc.Message, aForm.Text, MessageBoxButtons.OK, aLevel);
        }

        public static void TreatException(Form aForm, Exception aExc)
        {
            TreatException(aForm, aExc, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// These asserts do nothing unless the assert flag is set to true.
        /// </summary>
        public static void Assert(bool aCondition, String aMessage)
        {
            if (assert)
                System.Diagnostics.Debug.Assert(aCondition, aMessage);
        }

        public static void Assert(bool aCondition)
        {
            if (assert)
                System.Diagnostics.Debug.Assert(aCondition);
        }

        /// <summary>
        /// Off by default, so every Common.Assert call is skipped unless this is switched on at run
        /// time.
        /// </summary>
        public static bool assert = false;
    }
}
