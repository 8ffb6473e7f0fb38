/*
 * Runs the tuple generator's Main with Console.Out sent to a StringWriter and restores the console
 * in finally. It then checks the printed C#: tuple classes Tuple_1 to Tuple_15 and no more, a
 * finder returning the class for arity n, and a ToString joining members with commas.
 */
using System;
using System.IO;
using Xunit;

namespace Zalsabex.Tests
{
    /// <summary>
    /// Console.SetOut is process-wide, so tests sharing this collection must run one at a time.
    /// </summary>
    [Collection("Console")]
    public class GeneratorTests
    {
        [Fact]
        public void Main_PrintsTupleClassesAndTheirFinder()
        {
            var old = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Zendazo.Generator.App.Main(Array.Empty<string>());
            }
            finally
            {
                Console.SetOut(old);
            }

            string text = output.ToString();
            Assert.Contains("namespace Broo.Runtime {", text);
            Assert.Contains("public class Tuple_1 : Broo.ITuple {", text);
            Assert.Contains("public class Tuple_15 : Broo.ITuple {", text);
            Assert.DoesNotContain("Tuple_16", text);
            Assert.Contains("if (n == 15) return typeof(Tuple_15);", text);
            Assert.Contains("return string.Concat(Helpers.ToString(_member_0), \",\", Helpers.ToString(_member_1));", text);
        }
    }
}
