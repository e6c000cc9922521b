/*
 * Checks the hex form in both directions, and that values outside the enums or the known texts
 * throw.
 */
using System;
using WlanWizard.Lib.Common;
using WlanWizard.Lib.Control.Common;
using Xunit;

namespace WlanWizard.Lib.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void HexFormGoesBothWays()
        {
            // ',' and '$' are plain bytes here, 2c and 24, with no escaping.
            Assert.Equal("41-2c-24", StringUtil.ConvAsciiString2Hex("A,$"));
            Assert.Equal("c3-a9", StringUtil.ConvUtf82Hex("é"));
            // c3-a9 is the two-byte UTF-8 form of 'é', and 20 is a space.
            Assert.Equal("é A", StringUtil.ConvHexString2Utf8String("c3-a9-20-41"));
            // "no" is not hex, so Convert.ToByte throws.
            Assert.Throws<FormatException>(() => StringUtil.ConvHexString2Utf8String("no"));
        }

        [Fact]
        public void UnknownValuesAreRejected()
        {
            Assert.Throws<ArgumentException>(() => ObjaccConvertor.GetObjaccWlanCommModeValue(3));
            Assert.Throws<ArgumentException>(() => ObjaccConvertor.GetObjaccWlanAuthValue(4));
            Assert.Throws<ArgumentException>(() => ObjaccConvertor.GetObjaccWlanEncValue(6));
            Assert.Throws<ArgumentException>(() => ObjaccConvertor.GetObjaccEncValue("CKIP"));
        }
    }
}
