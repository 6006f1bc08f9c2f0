/*
 * Checks the argument helpers and the text and array converters on small literal inputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace torneTec.EIF.Tools.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void CheckArgumentSchemaGivesFirstFittingSchema()
        {
            Type[][] schemata = new Type[][]
            {
                new Type[] { typeof(int) },
                new Type[] { typeof(int), typeof(string) },
                new Type[] { typeof(int), typeof(object) },
            };
            // Both schema 1 and schema 2 fit 1,"a", since a string is an object; the first fitting
            // index is returned.
            Assert.Equal(1, ArgumentParser.CheckArgumentSchema(new object[] { 1, "a" }, schemata));
            Assert.Equal(2, ArgumentParser.CheckArgumentSchema(new object[] { 1, 2.5 }, schemata));
            // A null fits the string slot, while the asserts below show it never fits int.
            Assert.Equal(1, ArgumentParser.CheckArgumentSchema(new object[] { 1, null }, schemata));
            Assert.Equal(-1, ArgumentParser.CheckArgumentSchema(new object[] { "a" }, schemata));
            Assert.Equal(-1, ArgumentParser.CheckArgumentSchema(new object[] { null }, schemata));
            // The single-schema overload returns a bool, and two arguments against a one-type
            // schema do not fit.
            Assert.False(ArgumentParser.CheckArgumentSchema(new object[] { 1, 2 }, new Type[] { typeof(int) }));
        }

        [Fact]
        public void GetObjectsOfTypeTakesExactTypeOnly()
        {
            IList args = new object[] { "a", 1, new ArgumentException("x"), "b", null };
            Assert.Equal("a", ArgumentParser.GetObjectOfType<string>(args));
            Assert.Equal(new[] { "a", "b" }, ArgumentParser.GetObjectsOfType<string>(args));
            // ArgumentException is not taken for Exception, and the null entry is never returned,
            // so only exact types match.
            Assert.Null(ArgumentParser.GetObjectOfType<Exception>(args));
            Assert.Empty(ArgumentParser.GetObjectsOfType<Exception>(args));
        }

        [Fact]
        public void ArrayToStringWritesNestedSequencesInBraces()
        {
            object[] array = new object[] { 1, new List<object> { 2, 3 }, 4 };
            // The nested list is written in braces with the same separator.
            Assert.Equal("1,{2,3},4", ArrayHandler.ArrayToString(array, ",", e => e.ToString()));
        }

        [Fact]
        public void ByteBlockToByteArrayReadsHexPairs()
        {
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x12 }, TextConverter.ByteBlockToByteArray("0A ff12"));
            // An odd count of hex digits gives null, while a non-hex digit throws FormatException.
            Assert.Null(TextConverter.ByteBlockToByteArray("0A F"));
            Assert.Throws<FormatException>(() => TextConverter.ByteBlockToByteArray("0G"));
        }
    }
}
