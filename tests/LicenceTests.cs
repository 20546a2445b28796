using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ContentViewer;
using LicenseManagement;
using LicenseMaster;
using Microsoft.Win32;
using Xunit;
using CSP = LicenseManagement.ClientStringProcess;

namespace Tests
{
	public class LicenceTests
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

		/// <summary>Back to a computer that never ran the program (the run's own temporary registry).</summary>
		public static void FreshLicence()
		{
			LicMaster.killOnCriticalException = false;
			typeof(LicMaster).GetField("licStatus", Any).SetValue(null, "unknown");
			try { LicMaster.GetNrFileMigrations(); } catch (LicMaster.LicenseCriticalException) {}
			LicMaster.ClearLicenseData();
			try { Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Classes\CLSID\{" + typeof(LicMaster).GetField("addtInfoGUID", Any).GetValue(null) + "}"); } catch {}
			typeof(LicMaster).GetField("licStatus", Any).SetValue(null, "unknown");
			typeof(LicMaster).GetField("addtInfo", Any).SetValue(null, null);
		}

		static List<RegistryKey> UsedKeys()
		{
			string[] guids = (string[]) typeof(LicMaster).Assembly.GetType("LicenseMaster.Guids").GetField("guids", Any).GetValue(null);
			return guids.Select(g => Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\CLSID\{" + g + "}", true)).Where(k => k != null).ToList();
		}

		/// <summary>Closes the main window as the user does; the next test's frmMain is the program's main form.</summary>
		static void CloseMain(frmMain aMain)
		{
			Ui.Run(() => aMain.Close());
			Ui.Forget(aMain);
		}

		static object Call(object aTarget, string aMethod, params object[] aArgs)
		{
			Type type = aTarget as Type ?? aTarget.GetType();
			return type.GetMethods(Any).First(m => m.Name == aMethod && m.GetParameters().Length == aArgs.Length)
				.Invoke(aTarget is Type ? null : aTarget, aArgs);
		}

		[Fact]
		public void DemoCountsDownAndIsKeptInTheRegistry()
		{
			FreshLicence();
			Assert.Equal(20, LicMaster.GetNrFileMigrations());
			Assert.False(LicMaster.IsActivated);
			Assert.Equal(19, LicMaster.DecreaseNrFileMigrations(1));
			int keys = UsedKeys().Count;
			Assert.InRange(keys, 300, 400);
			Assert.Equal(19, LicMaster.GetNrFileMigrations());
			Assert.Equal(0, LicMaster.DecreaseNrFileMigrations(25));
			Assert.Equal(20, LicMaster.DecreaseNrFileMigrations(-30));
			Assert.Equal(keys, UsedKeys().Count);
		}

		[Theory]
		[InlineData("changed value")]
		[InlineData("differing keys")]
		[InlineData("under 300 keys")]
		[InlineData("additional info changed")]
		public void AlteredKeysReadAsTampered(string aHow)
		{
			FreshLicence();
			LicMaster.DecreaseNrFileMigrations(1);
			if (aHow == "additional info changed") {
				LicMaster.additionalInfo = "ACME";
				Assert.Equal(19, LicMaster.GetNrFileMigrations());
				Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes\CLSID\{50482D05-D826-4CFD-B893-385AF377F116}").SetValue("", "ACMF");
			}
			List<RegistryKey> keys = UsedKeys();
			if (aHow == "changed value") keys[0].SetValue("", "x" + keys[0].GetValue(""));
			if (aHow == "differing keys") keys[5].SetValue("", (long.Parse(keys[5].GetValue("").ToString()) + 1).ToString());
			if (aHow == "under 300 keys") foreach (RegistryKey key in keys.Skip(299)) Registry.LocalMachine.DeleteSubKeyTree(key.Name.Substring(key.Name.IndexOf('\\') + 1));
			Exception exc = Assert.Throws<LicMaster.LicenseCriticalException>(() => LicMaster.GetNrFileMigrations());
			Assert.Equal("The license data appears to be tampered.", exc.Message);
			FreshLicence();
		}

		[Fact]
		public void InstallCheckAndUninstallExitWithZero()
		{
			FreshLicence();
			Assert.Equal(0, Call(typeof(frmMain), "Main", (object) new[] { "TelleRia_Install_Check_For_IPath" }));
			Assert.Equal(0, Call(typeof(frmMain), "Main", (object) new[] { "TelleRia_Uninstall_Deactivate" }));
			Assert.False(LicMaster.IsActivated);
		}

		[Fact]
		public void DisplayKeysShowsTheFirst20KeysInUse()
		{
			FreshLicence();
			LicMaster.DecreaseNrFileMigrations(0);
			string label = null, text = null;
			LicMaster.displayGUIDs = 20;
			Ui.Run(() => LicMaster.GetNrFileMigrations(), null, f => {
				label = ((frmCopy) f).lblName.Text;
				text = f.Controls.OfType<TextBox>().Single().Text;
				f.Close();
			});
			Assert.Equal("First 20 found on this computer:", label);
			Assert.Equal(20, text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
		}

		[Fact]
		public void StartShowsDemoNoticeAndKeepsWindowPosition()
		{
			FreshLicence();
			frmMain main = new frmMain(new string[0]);
			List<string> texts = Ui.Run(() => { main.Show(); Ui.Pump(() => false, 1500); });
			Assert.StartsWith("TelleRia is running in demo mode. You have 20 file migrations left.", texts.Single());
			Assert.Equal(new[] { "&File", "&Mapping", "Mig&rate", "&Help" }, main.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			main.SetBounds(31, 42, 700, 500);
			CloseMain(main);
			Assert.Equal(new[] { 31, 42, 700, 500 }, Settings.MainWindowPosition);
		}

		[Fact]
		public void HelpMenuActivateDeactivateAndAbout()
		{
			FreshLicence();
			frmMain main = new frmMain(new string[0]);
			Ui.Run(() => { main.Show(); Ui.Pump(() => false, 300); });
			MenuItem help = main.Menu.MenuItems[3];
			Func<string, MenuItem> item = text => help.MenuItems.Cast<MenuItem>().Single(m => m.Text == text);

			List<string> refusals = new List<string>();
			Ui.Run(() => item("Acti&vate product").PerformClick(), null, f => {
				frmSimpleActivate form = (frmSimpleActivate) f;
				form.txtName.Text = "Some One"; form.txtCompany.Text = "ACME";
				form.txtAC.Text = "";
				refusals.AddRange(Ui.Run(() => form.AcceptButton.PerformClick()));
				form.txtAC.Text = "00000-00000-00000-00000-00000-00000-00000";
				refusals.AddRange(Ui.Run(() => form.AcceptButton.PerformClick()));
				Assert.True(form.Visible);
				form.DialogResult = DialogResult.Cancel;
			});
			Assert.Equal(new[] { "Empty activation code.", "Wrong activation code." }, refusals);
			Assert.False(LicMaster.IsActivated);
			Assert.Equal(20, LicMaster.GetNrFileMigrations());

			Assert.Equal(new[] { "This product is not activated." }, Ui.Run(() => item("&Deactivate product").PerformClick()));
			Type shown = null;
			Ui.Run(() => item("&About").PerformClick(), null, f => { shown = f.GetType(); f.Close(); });
			Assert.Equal(typeof(frmAbout), shown);
			CloseMain(main);
		}

		[Fact]
		public void ToolbarButtonsDoWhatTheirMenuItemsDo()
		{
			FreshLicence();
			frmMain main = new frmMain(new string[0]);
			Ui.Run(() => { main.Show(); Ui.Pump(() => false, 300); });
			ToolBar bar = main.Controls.OfType<ToolBar>().Single(t => t.Buttons.Count > 0);
			var pairs = new[] { ("NEW", 0, "&New ..."), ("OPEN", 0, "&Open ..."), ("SAVE", 0, "&Save"),
				("MIGRATE FILE", 2, "F&ile ..."), ("MIGRATE FOLDER", 2, "F&older ...") };
			foreach (var (tag, menu, text) in pairs) {
				Func<Action, string> shows = action => {
					List<string> seen = new List<string>();
					seen.AddRange(Ui.Run(action, null, f => { seen.Add(f.GetType().Name); f.DialogResult = DialogResult.Cancel; }));
					return string.Join("|", seen);
				};
				ToolBarButton button = bar.Buttons.Cast<ToolBarButton>().Single(b => tag.Equals(b.Tag));
				string byButton = shows(() => Call(main, "mainToolbar_ButtonClick", bar, new ToolBarButtonClickEventArgs(button)));
				string byMenu = shows(() => main.Menu.MenuItems[menu].MenuItems.Cast<MenuItem>().Single(m => m.Text == text).PerformClick());
				Assert.NotEqual("", byMenu);
				Assert.Equal(byMenu, byButton);
			}
			CloseMain(main);
		}

		[Fact]
		public void ActivateDialogRequestCodeParsesAndWrongCodeIsRefused()
		{
			using (frmActivate form = new frmActivate("SWTelleRia", "L7", frmActivate.GetComputerId(), null)) {
				CSP.ClientStringComps comps = CSP.ProcessClientString(form.txtARC.Text);
				Assert.Null(comps.result_type);
				Assert.Equal(new[] { "SWTelleRia", "L7", frmActivate.GetComputerId() }, new[] { comps.application, comps.license, comps.comp_id });
				Assert.DoesNotContain("_", frmActivate.GetComputerId());
				Assert.True(frmActivate.CheckComputerId(frmActivate.GetComputerId()));
				form.txtAC.Text = "ACME_0123456789";
				Assert.Equal(new[] { "Wrong activation code." }, Ui.Run(() => Ui.Click(form, form.AcceptButton)));
				Assert.Null(form.CompanyId());
			}
		}

		[Theory]
		[InlineData("10 20 300 400 ", new[] { 10, 20, 300, 400 })]
		[InlineData("-5 0 640 480", new[] { -5, 0, 640, 480 })]
		[InlineData("10 20 300", null)]
		[InlineData("10 20 300 40000", null)]
		[InlineData("a b c d", null)]
		public void MainWindowPositionParsing(string aStored, int[] aPosition)
		{
			Registry.CurrentUser.CreateSubKey(@"Software\SELTALOR\TelleRia").SetValue("MainWindowPosition", aStored);
			Assert.Equal(aPosition, Settings.MainWindowPosition);
		}
	}
}
