/*
 * Checks CRC16 against known check values, over a byte range inside a larger buffer, and checks
 * the two-byte trailer that AppendCrc adds.
 */
using System.Text;
using ControlCenter.Helper.Pairing.BLE;
using Xunit;

namespace ControlCenter.Tests
{
    public class Crc16Tests
    {
        [Fact]
        public void Calculate_GivesTheKermitCheckValues()
        {
            Assert.Equal(0x2189, CRC16.Calculate(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal(0x0000, CRC16.Calculate(new byte[0]));
            Assert.Equal(0x1189, CRC16.Calculate(new byte[] { 0x01 }));
        }

        [Fact]
        public void Calculate_WithOffset_CoversOnlyThatRange()
        {
            // Two leading bytes and two trailing bytes surround the digits, so offset 2 and length
            // 9 cover exactly "123456789" and must give the same 0x2189.
            var framed = Encoding.ASCII.GetBytes("xx123456789yy");
            Assert.Equal(0x2189, CRC16.Calculate(framed, 2, 9));
        }

        [Fact]
        public void AppendCrc_AddsTheCrcLowByteFirst()
        {
            var data = Encoding.ASCII.GetBytes("123456789");
            // The result is 11 bytes long: the 9 data bytes, then 0x89 at index 9 and 0x21 at
            // index 10.
            var framed = CRC16.AppendCrc(data);
            Assert.Equal(new byte[] { 0x89, 0x21 }, new[] { framed[9], framed[10] });
            // A reflected CRC without final XOR leaves a zero residue over data plus CRC.
            Assert.Equal(0, CRC16.Calculate(framed));
        }
    }
}
