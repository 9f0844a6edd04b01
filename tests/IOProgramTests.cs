/*
 * Drives two of the sample programs through a Terminal, answering the IP prompt and pressing menu
 * keys as a user would, then checks the text each program printed. The digital test runs the same
 * program twice on one address and expects the second run to see what the first left behind. The
 * encoder test parses every printed count and checks how the counts grow over time.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace HSDAQNet.Tests
{
    /// <summary>
    /// The digital, analog-output and encoder sample programs, started and driven as a user would,
    /// each on a loopback address of its own.
    /// </summary>
    public class IOProgramTests
    {
        /// <summary>
        /// Waiting for the quit line first makes sure the menu is shown before the key is sent. The
        /// returned text is everything printed up to the close prompt. Disposing the terminal kills
        /// the process.
        /// </summary>
        static string Run004(string ip, string option)
        {
            using var terminal = new Terminal("004_ET7H24BasicIO");
            terminal.EnterIp(ip);
            terminal.WaitFor("Q) Quit");
            terminal.Send(option);
            return terminal.WaitFor("Press any key to close...");
        }

        [Fact]
        public void Program004_WritesDo_AndALaterRunReadsItBack()
        {
            string written = Run004("127.0.0.4", "2");
            Assert.Contains("Write DO value : 7", written);
            Assert.Contains("Write DO bit value : 2", written);

            // This second process uses the same address. It expects 2, the last bit write, rather
            // than the earlier 7, and it expects the DI value to mirror the DO value.
            string read = Run004("127.0.0.4", "1");
            Assert.Contains("DI value : 2", read);
            Assert.Contains("DO value : 2", read);
        }

        [Fact]
        public void Program005_CountsFromTheClearUntilQ()
        {
            using var terminal = new Terminal("005_ET7H24Encoder");
            terminal.EnterIp("127.0.0.5");
            terminal.WaitFor("Q) Quit");
            terminal.Send("2");
            // Each WaitFor holds the next keys back until the menu it answers has been printed.
            terminal.WaitFor("[8] 60  KHz");
            terminal.Send("\n");
            terminal.Send("1");
            terminal.WaitFor("[2] A/B Phase");
            terminal.Send("2\n");
            terminal.Send("9");
            terminal.WaitFor("ENC value : ");
            // The pause lets several readings print before q stops the loop.
            Thread.Sleep(1600);
            terminal.Send("q");
            string printed = terminal.WaitFor("Press any key to close...");

            // The checks need at least three readings. The first must be non-zero but small, close
            // to the clear. The readings must never fall, and they must rise by at least 500
            // overall.
            uint[] counts = Regex.Matches(printed, @"ENC value : (\d+)").Select(m => uint.Parse(m.Groups[1].Value)).ToArray();
            Assert.True(counts.Length >= 3);
            Assert.InRange(counts[0], 1u, 30000u);
            Assert.Equal(counts.OrderBy(c => c), counts);
            Assert.True(counts.Last() - counts[0] >= 500);
        }
    }
}
