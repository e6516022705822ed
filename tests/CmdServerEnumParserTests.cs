/*
 * Checks CmdServerEnumParser with three properties per item, '.' between properties and ';'
 * between items. The tests show that every item reaches ItemFound with the given state and is
 * counted, even with a wrong property count or a failing handler. Blank input gives zero items,
 * and null input throws.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Internal.Tests
{
    public class CmdServerEnumParserTests
    {
        /// <summary>
        /// Parses input with 3 properties per item and records each callback's state and properties
        /// </summary>
        private static List<object[]> Parse(string input, out int noItems, ItemCallback extra = null)
        {
            List<object[]> found = new List<object[]>();
            CmdServerEnumParser parser = new CmdServerEnumParser(3, '.', ';');
            parser.ItemFound = (state, properties) => { found.Add(new object[] { state, properties }); };
            // The extra handler is chained after the recorder, so an item that makes it throw is
            // already recorded; adding null leaves the delegate unchanged.
            parser.ItemFound += extra;
            parser.Parse(input, "state", out noItems);
            return found;
        }

        [Fact]
        public void EachItemReachesItemFoundWithItsPropertiesAndTheState()
        {
            int noItems;
            List<object[]> found = Parse("a.b.c; d.e.f", out noItems);

            Assert.Equal(2, noItems);
            Assert.Equal(2, found.Count);
            Assert.Equal("state", found[0][0]);
            Assert.Equal(new object[] { "a", "b", "c" }, (object[])found[0][1]);
            // The space after ';' stays on the first property, so properties are not trimmed.
            Assert.Equal(new object[] { " d", "e", "f" }, (object[])found[1][1]);
        }

        [Fact]
        public void WrongPropertyCountAndFailingCallbackDoNotStopTheItems()
        {
            int noItems;
            // 'a.b' has two properties instead of three and 'boom' makes the extra handler throw,
            // yet both still count and 'd.e.f' is still parsed.
            List<object[]> found = Parse("a.b;boom.x.y;d.e.f", out noItems,
                (state, properties) => { if ((string)properties[0] == "boom") throw new InvalidOperationException(); });

            Assert.Equal(3, noItems);
            Assert.Equal(3, found.Count);
            Assert.Equal(new object[] { "a", "b" }, (object[])found[0][1]);
            Assert.Equal(new object[] { "d", "e", "f" }, (object[])found[2][1]);
        }

        [Fact]
        public void BlankInputGivesNoItemsAndNullInputThrows()
        {
            int noItems;
            Assert.Empty(Parse("   ", out noItems));
            Assert.Equal(0, noItems);

            // Null input gives a GeneralException, not a NullReferenceException.
            Assert.Throws<GeneralException>(() => Parse(null, out noItems));
        }
    }
}
