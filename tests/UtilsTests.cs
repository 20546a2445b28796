using System.Drawing;
using System.Windows.Forms;
using TelleRia;
using Xunit;

namespace Tests
{
	/// <summary>Rules of PelnoFenUtils' timers and form widths.</summary>
	public class UtilsTests
	{
		[Fact]
		public void EndRecordTimeWithoutStartDoesNothing()
		{
			// Ending a timer that never started is ignored and creates no record.
			PelnoFenUtils.EndRecordTime("never started");
			PelnoFenUtils.StartRecordTime("condition");
			PelnoFenUtils.EndRecordTime("never started either", false, "condition");
			PelnoFenUtils.EndRecordTime("condition");
			Assert.Null(PelnoFenUtils.RecordTime("never started"));
			// A matched start and end leave the level at 0.
			Assert.Equal(0, PelnoFenUtils.RecordTime("condition").level);
		}

		[Fact]
		public void AdjustWidthMovesOnlyTheLimitsThatAreSet()
		{
			using (Form form = new Form { Width = 300, MinimumSize = new Size(300, 0) }) {
				// A MaximumSize width of 0 means no limit, so it stays 0; the set minimum follows
				// the new width.
				PelnoFenUtils.AdjustWidth(form, 400);
				Assert.Equal(new[] { 400, 400, 0 }, new[] { form.Width, form.MinimumSize.Width, form.MaximumSize.Width });
				form.MaximumSize = new Size(400, 0);
				PelnoFenUtils.AdjustWidth(form, 350);
				Assert.Equal(new[] { 350, 350, 350 }, new[] { form.Width, form.MinimumSize.Width, form.MaximumSize.Width });
			}
		}
	}
}
