using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
	/// <summary>
	/// Test helper: runs code that may show modal message boxes or dialogs, answers them, and keeps
	/// the message boxes' texts.
	/// </summary>
	public static class Ui
	{
		/// <summary>
		/// Message boxes are answered by aAnswer(text) (OK when null); any other modal form is
		/// handed to aDialog once, which fills it and closes it (Cancel when null).
		/// </summary>
		public static List<string> Run(Action aAction, Func<string, DialogResult> aAnswer = null, Action<Form> aDialog = null)
		{
			List<string> texts = new List<string>();
			HashSet<Form> seen = new HashSet<Form>();
			Timer timer = new Timer();
			timer.Interval = 30;
			timer.Tick += delegate {
				foreach (Form f in new List<Form>(OpenForms())) {
					// until Mono raised Shown, the form's Load may still come and overwrite what is filled in
					if (!f.Visible || !f.Modal || seen.Contains(f) || !(bool) ShownRaised.GetValue(f)) continue;
					seen.Add(f);
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					if (text != null) {
						string message = (string) text.GetValue(f);
						texts.Add(message);
						f.DialogResult = (aAnswer == null) ? DialogResult.OK : aAnswer(message);
						continue;
					}
					// Mono's file and folder dialogs read the folder on a thread that fails when the dialog is gone before it ends
					if (f.GetType().Name == "DialogForm") Pump(() => false, 1000);
					if (aDialog != null) aDialog(f);
					else f.DialogResult = DialogResult.Cancel;
				}
			};
			timer.Start();
			try { aAction(); }
			finally { timer.Stop(); timer.Dispose(); }
			return texts;
		}

		static readonly FieldInfo ShownRaised = typeof(Form).GetField("shown_raised", BindingFlags.NonPublic | BindingFlags.Instance);

		static IEnumerable<Form> OpenForms()
		{
			foreach (Form f in Application.OpenForms) yield return f;
		}

		/// <summary>Handles this thread's window messages until aDone gives true or aMs have passed.</summary>
		public static void Pump(Func<bool> aDone, int aMs)
		{
			DateTime end = DateTime.Now.AddMilliseconds(aMs);
			while (!aDone() && DateTime.Now < end) {
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Lets go of a main window that a test is done with, as the ended program would: its idle
		/// handler, which otherwise keeps taking the focus, and the program's main-form pointer.
		/// </summary>
		public static void Forget(ContentViewer.frmMain aMain)
		{
			Application.Idle -= (EventHandler) Delegate.CreateDelegate(typeof(EventHandler), aMain, "FrmMain_Idle");
			typeof(ContentViewer.frmMain).GetField("_mainForm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>Clicks a button as the user does: the form is shown first.</summary>
		public static void Click(Form aForm, IButtonControl aButton)
		{
			if (!aForm.Visible) aForm.Show();
			aButton.PerformClick();
		}
	}
}
