using LicenseManagement;
using Xunit;
using CSP = LicenseManagement.ClientStringProcess;

namespace Tests
{
	/// <summary>
	/// Client strings are underscore-separated: a type, the application, the license number and the
	/// computer id, then the fields that belong to that type. These tests fix the parsed parts and
	/// the exact error texts.
	/// </summary>
	public class ClientStringTests
	{
		[Fact]
		public void ParsesGoodStringsOfEachType()
		{
			CSP.ClientStringComps arc = CSP.ProcessClientString(CSP.GenerateARC("TelleRia", "L1", "PC7", "AB12"));
			// An ARC parse is checked only for its parts, and its result_type stays null.
			Assert.Null(arc.result_type);
			Assert.Equal(new[] { "ARC", "TelleRia", "L1", "PC7" }, new[] { arc.type, arc.application, arc.license, arc.comp_id });

			CSP.ClientStringComps drc = CSP.ProcessClientString(CSP.GenerateDRC("TelleRia", "L1", "PC7"));
			Assert.Equal("DC", drc.result_type);
			// A DRC parse yields a fresh DC as its result, and that DC must pass CheckDC.
			Assert.True(CSP.CheckDC(drc.result));

			// The DCC built from that DC gives the same DC back, so the two can be matched.
			CSP.ClientStringComps dcc = CSP.ProcessClientString(CSP.GenerateDCC("TelleRia", "L1", "PC7", drc.result));
			Assert.Equal("DCC_OK", dcc.result_type);
			Assert.Equal(drc.result, dcc.dc);
			Assert.Contains("DCC OK", CSP.GetMessage(dcc));
		}

		/// <summary>
		/// A blank field such as " " counts as missing. Several missing fields are reported in one
		/// message. Only "AB12" is accepted as a randomizer, so "ab12" is wrong. A bad DC is
		/// reported before the DCC field is looked at.
		/// </summary>
		[Theory]
		[InlineData("XRC_A_L_C", "unknown string type")]
		[InlineData("ARC_A", "missing license no., computer id.")]
		[InlineData("DRC_ _L", "missing application, computer id.")]
		[InlineData("ARC_A_L_C_ab12", "wrong randomizer")]
		[InlineData("ARC_A_L_C", "missing randomizer")]
		[InlineData("ARC_A_L_C_AB12_X", "excess fields in string")]
		[InlineData("DRC_A_L_C_X", "excess fields in string")]
		[InlineData("DCC_A_L_C_0123456789ABCD_XXXX", "wrong DC")]
		[InlineData("DCC_A_L_C", "missing DC")]
		public void ReportsEachError(string aString, string aError)
		{
			CSP.ClientStringComps comps = CSP.ProcessClientString(aString);
			Assert.Equal("error", comps.result_type);
			Assert.Equal(aError, comps.result);
			// GetMessage of the raw string ends with the same error text, followed by "\n".
			Assert.EndsWith("error: " + aError + "\n", CSP.GetMessage(aString));
		}

		[Fact]
		public void DccOfAnotherComputerOrWithExtraFieldsIsRefused()
		{
			string dc = CSP.GenerateDC();
			string dcc = CSP.GenerateDCC("A", "L", "C1", dc);
			// A DCC is bound to its computer id. Swapping C1 for C2 keeps the DC valid but gives
			// "DCC mismatch".
			Assert.Equal("DCC mismatch", CSP.ProcessClientString(dcc.Replace("_C1_", "_C2_")).result);
			Assert.Equal("missing DCC", CSP.ProcessClientString("DCC_A_L_C1_" + dc).result);
			Assert.Equal("excess fields in string", CSP.ProcessClientString(dcc + "_X").result);
		}

		[Fact]
		public void CheckDCRefusesAChangedCharacter()
		{
			string dc = CSP.GenerateDC();
			Assert.True(CSP.CheckDC(dc));
			char last = dc[dc.Length - 1];
			// The replacement character always differs from the last one, so the DC is always
			// changed. A 10-character prefix is refused as well.
			Assert.False(CSP.CheckDC(dc.Substring(0, dc.Length - 1) + (last == 'A' ? 'B' : 'A')));
			Assert.False(CSP.CheckDC(dc.Substring(0, 10)));
		}
	}

	public class DeactivateDialogTests
	{
		[Fact]
		public void RefusesEmptyAndWrongCodesAndAcceptsAGoodOne()
		{
			int calls = 0;
			// The callback may run only once a valid DC is accepted. calls counts the runs.
			using (frmDeactivate form = new frmDeactivate("TelleRia", "L1", "PC7", null, () => calls++)) {
				// GenerateDRC gives the same string for the same three values, so the shown DRC
				// can be compared directly.
				Assert.Equal(CSP.GenerateDRC("TelleRia", "L1", "PC7"), form.txtDRC.Text);
				form.txtDC.Text = "";
				Assert.Equal(new[] { "Empty deactivation code." }, Ui.Run(() => Ui.Click(form, form.AcceptButton)));
				form.txtDC.Text = "0123456789ABCD";
				Assert.Equal(new[] { "Wrong deactivation code." }, Ui.Run(() => Ui.Click(form, form.AcceptButton)));
				Assert.Equal(0, calls);
				// A refused code leaves the DCC box empty.
				Assert.Equal("", form.txtDCC.Text);

				string dc = CSP.GenerateDC();
				form.txtDC.Text = dc;
				Assert.Empty(Ui.Run(() => Ui.Click(form, form.AcceptButton)));
				Assert.Equal(1, calls);
				Assert.Equal(CSP.GenerateDCC("TelleRia", "L1", "PC7", dc), form.txtDCC.Text);
			}
		}
	}
}
