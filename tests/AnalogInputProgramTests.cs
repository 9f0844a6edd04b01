/*
 * Each test starts one sample program in a Terminal, enters an IP address, waits for a marker text
 * and then asserts on what the program printed. Continuous programs are stopped by sending "q"
 * after a pause. Rows pulls the sample lines out of the printed text so the data itself can be
 * checked. The using declaration disposes each Terminal when its test ends.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace HSDAQNet.Tests
{
    /// <summary>
    /// The analog-input sample programs, started and driven as a user would, on the stand-in module.
    /// </summary>
    public class AnalogInputProgramTests
    {
        /// <summary>
        /// Multiline makes ^ and $ match at every line. A row is exactly four unsigned values, each
        /// with four decimals, such as "2.5000,4.5000,2.5000,0.5000". A line with a minus sign or a
        /// fifth value does not match.
        /// </summary>
        static readonly Regex Row = new Regex(@"^\d+\.\d{4},\d+\.\d{4},\d+\.\d{4},\d+\.\d{4}$", RegexOptions.Multiline);

        static string[] Rows(string printed)
        {
            // Turning each carriage return into a newline lets rows that end only in \r count as
            // lines. A "\r\n" pair becomes an empty line, which never matches.
            return Row.Matches(printed.Replace('\r', '\n')).Select(m => m.Value).ToArray();
        }

        [Fact]
        public void Program001_ReadsTenThousandSamplesAfterTheCalibration()
        {
            using var terminal = new Terminal("001_callnetcore");
            terminal.EnterIp("127.0.0.1");
            string printed = terminal.WaitFor("Press 'Q' to quit program");

            Assert.Contains("Ch=8,Gain=0,TrigMode=0,sampleRate=35000,targetCnt=10000", printed);
            // If the total line is missing, total is -1, so the range 0 to -1 below fails for
            // every channel.
            int total = printed.IndexOf("AP total read = 10000");
            for (int ch = 0; ch < 8; ch++)
                Assert.InRange(printed.IndexOf($"[ch{ch}]Gain = "), 0, total);
        }

        [Fact]
        public void Program002_ReadsHexUntilQ()
        {
            using var terminal = new Terminal("002_callnetcore");
            terminal.EnterIp("127.0.0.1");
            terminal.WaitFor("Start capturing");
            Thread.Sleep(3000);
            terminal.Send("q");
            string printed = terminal.WaitFor("Press 'Q' to quit program");

            Assert.Contains("Ch=8,Gain=0,TrigMode=0,sampleRate=1000,targetCnt=0", printed);
            // The pattern needs at least one dot printed before the total line.
            Match total = Regex.Match(printed, @"\.+\s*AP total read = (\d+)");
            Assert.True(total.Success, printed);
            Assert.True(uint.Parse(total.Groups[1].Value) > 0);
        }

        [Fact]
        public void Program003_RefusesAMalformedIp_ThenCountsUntilQ()
        {
            using var terminal = new Terminal("003_ET7H24AIContinueMode");
            // The last octet is above 255, so the program must refuse this address and prompt
            // again.
            terminal.EnterIp("127.0.0.256");
            terminal.WaitFor("Please enter the correct IP");
            terminal.Send("127.0.0.1\n");
            string started = terminal.WaitFor("Start AI scan!");
            Thread.Sleep(1500);
            terminal.Send("q");
            string printed = terminal.WaitFor("Press any key to close...");

            // The prompt appears once for the refused address and once for the accepted one.
            Assert.Equal(2, Regex.Matches(started, "Please Enter IP!!").Count);
            Assert.Contains("Module Name      : ET-7H24", started);
            Assert.Matches(@"Firmware Version : \S+", started);
            Assert.Matches(@"HSDAQ Version    : V\.\S+", started);
            Assert.Matches(@"HSDAQNet Version : V\.\d+\.\d+", started);
            Assert.Contains("Channel    : 4", started);
            Assert.Contains("Samplerate : 30000", started);
            Assert.Contains("targetcnt  : 0", started);
            // Only numbers that end in a carriage return after the scan starts are counted.
            uint[] counts = Regex.Matches(printed[printed.IndexOf("Start AI scan!")..], @"(\d+)\r").Select(m => uint.Parse(m.Groups[1].Value)).ToArray();
            Assert.True(counts.Distinct().Count() > 1);
            // Comparing with the sorted copy requires the counts never to go down.
            Assert.Equal(counts.OrderBy(c => c), counts);
            Assert.Contains("Total reads : " + counts.Last(), printed);
            Assert.True(counts.Last() > 0);
        }

        [Fact]
        public void Program006_PrintsFortySamplesOfTheSignalInTenRows()
        {
            using var terminal = new Terminal("006_ET7H24AIBuffreNSample");
            terminal.EnterIp("127.0.0.1");
            string printed = terminal.WaitFor("Press any key to close...");

            Assert.Contains("Samplerate : 80000", printed);
            Assert.Contains("targetcnt  : 40", printed);
            string[] rows = Rows(printed);
            Assert.Equal(10, rows.Length);
            for (int frame = 0; frame < 10; frame++)
            {
                // For example, frame 0 gives 2.5000, 4.5000, 2.5000 and 0.5000 for channels 0 to
                // 3, because each channel is shifted a quarter period.
                string expected = string.Join(",", Enumerable.Range(0, 4).Select(ch => (2.5 + 2.0 * Math.Sin(2 * Math.PI * frame / 100 + ch * Math.PI / 2)).ToString("F4")));
                Assert.Equal(expected, rows[frame]);
            }
            Assert.Contains("Total reads : 40", printed);
        }

        [Fact]
        public void Program007_PrintsTheBlockFromTheTriggerFrame()
        {
            using var terminal = new Terminal("007_ET7H24AITrigger");
            terminal.EnterIp("127.0.0.1");
            string printed = terminal.WaitFor("Press any key to close...");

            Assert.Contains("Mode       : 6", printed);
            Assert.Contains("Samplerate : 20000", printed);
            string[] rows = Rows(printed);
            Assert.Equal(100, rows.Length);
            // At least one value in the first printed row must be below 1.5.
            Assert.Contains(rows[0].Split(','), value => float.Parse(value) < 1.5f);
            Assert.Contains("Total reads : 4000", printed);
        }

        [Fact]
        public void Program006_SaysConnectFailWhereNoModuleAnswers()
        {
            using var terminal = new Terminal("006_ET7H24AIBuffreNSample");
            // No module answers at this address, so the program must report the failure and print
            // no module details.
            terminal.EnterIp("192.0.2.1");
            string printed = terminal.WaitFor("Press any key to close...");

            Assert.Contains("Connect Fail", printed);
            Assert.DoesNotContain("Module Name", printed);
        }
    }
}
