using System.Linq;
using KeyGen;
using Xunit;

namespace Tests
{
	public class KeyGenTests
	{
		[Fact]
		public void MixThenUnmixGivesBackBothInputs()
		{
			byte[] hash = Enumerable.Range(1, 16).Select(i => (byte) (i * 29)).ToArray();
			byte[] pad = { 0xA5, 0x5A, 0xFF, 0x01 };
			byte[] mixed = BitMasher.mix(hash, 4, pad, 1);
			byte[] padBack = new byte[pad.Length];
			byte[] hashBack = BitMasher.unmix(mixed, 4, padBack, 1);
			Assert.Equal(hash, hashBack.Take(hash.Length).ToArray());
			Assert.Equal(pad, padBack);
		}

		[Fact]
		public void Base32GivesBackThe22Bytes()
		{
			byte[] key = Enumerable.Range(0, 22).Select(i => (byte) (i * 37 + 5)).ToArray();
			key[21] &= 0x7F; // the last three characters carry 15 bits
			string serial = Base32_to.toString(key);
			Assert.Equal(35, serial.Length);
			Assert.Equal(key, Base32_from.fromString(serial));
		}

		[Fact]
		public void CheckRefusesASerialNotMadeForTheNameAndEmail()
		{
			string serial = Base32_to.toString(Enumerable.Range(0, 22).Select(i => (byte) (i * 5)).ToArray());
			Assert.NotEqual(Generator.GOOD_MARK, Checker.check("Some One", "some@where.example", serial));
		}
	}
}
