/*
 * Tests run the converter through its entry point with command-line arguments, capturing console
 * output and switching to a German culture, then check the files it writes in a temporary folder.
 * xUnit makes a new instance for each test, so each test gets its own folder, which Dispose
 * deletes recursively. Run restores the console writer and the culture in its finally block, so a
 * failing run does not leak either into later tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Xunit;

namespace Export_DJI_Waypoints.Tests
{
    /// <summary>
    /// Runs the program through its own Main, as a user does, on files in a temporary folder,
    /// under a culture with a decimal comma that must not change the files
    /// </summary>
    public class ProgramTests : IDisposable
    {
        const string Header = "Latitude, Longitude, Altitude, Speed, TimeLimit, YawDegree, HoldTime, StartDelay, Period, RepeatTime, RepeatDistance, TurnMode";
        readonly string dir = Directory.CreateTempSubdirectory("awm2csv").FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static string Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter captured = new StringWriter();
            Console.SetOut(captured);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes 45.5 as "45,5", so any culture-dependent number formatting or parsing
            // would break the comma-separated columns the asserts expect.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The argument array is wrapped in an object array, so the strings arrive as
                // Main's single string[] parameter rather than as separate arguments.
                Assembly.Load("AWM2CSV").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
                CultureInfo.CurrentCulture = culture;
            }
            return captured.ToString();
        }

        [Fact]
        public void Awm_to_csv_beside_the_input()
        {
            string awm = Path.Combine(dir, "mission.AWM");
            File.WriteAllText(awm, "<Mission><WayPoint><Latitude>45.5</Latitude><Longitude>-75.25</Longitude><Altitude>30</Altitude><TurnMode>Clockwise</TurnMode></WayPoint>"
                + "<WayPoint><Latitude>1</Latitude><Longitude>2</Longitude><Altitude>3</Altitude><Speed>4</Speed><TimeLimit>5</TimeLimit><YawDegree>6</YawDegree><HoldTime>7</HoldTime>"
                + "<StartDelay>8</StartDelay><Period>9</Period><RepeatTime>10</RepeatTime><RepeatDistance>11</RepeatDistance><TurnMode>CounterClockwise</TurnMode></WayPoint></Mission>");

            Run("-i", awm);

            // The first waypoint has no Speed through RepeatDistance elements, so those columns
            // are expected as 0.
            Assert.Equal(new[] { Header, "45.5, -75.25, 30, 0, 0, 0, 0, 0, 0, 0, 0, Clockwise", "1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, CounterClockwise" },
                File.ReadAllLines(Path.Combine(dir, "mission.csv")));
        }

        [Fact]
        public void Csv_to_awm_and_back()
        {
            string csv = Path.Combine(dir, "plan.csv"), awm = Path.Combine(dir, "plan.awm"), back = Path.Combine(dir, "back.csv");
            string[] lines = { Header, "45.5, -75.25, 30, 5, 0, 90, 2, 0, 0, 0, 0, Clockwise", "1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, CounterClockwise" };
            File.WriteAllLines(csv, lines);

            // The "-r true" run turns the CSV into AWM XML. The second run, without -r, converts
            // it back and must reproduce every line exactly, header included.
            Run("-i", csv, "-r", "true", "-o", awm);
            XmlDocument doc = new XmlDocument();
            doc.Load(awm);
            XmlNodeList waypoints = doc.GetElementsByTagName("WayPoint");
            Assert.Equal(2, waypoints.Count);
            Assert.Equal("-75.25", waypoints[0]["Longitude"].InnerText);
            Assert.Equal("CounterClockwise", waypoints[1]["TurnMode"].InnerText);

            Run("-i", awm, "-o", back);
            Assert.Equal(lines, File.ReadAllLines(back));
        }

        [Fact]
        public void Help_with_h_or_no_argument()
        {
            Assert.StartsWith("Usage: AWM2CSV -i input_file_path", Run("-h"));
            Assert.Contains("--reverse=", Run());
        }

        [Fact]
        public void Mistakes_are_reported()
        {
            string missing = Path.Combine(dir, "missing.awm");
            // A missing input must only produce a message and no CSV beside it.
            Assert.Contains("++The input xml file does not exist", Run("-i", missing));
            Assert.False(File.Exists(Path.Combine(dir, "missing.csv")));

            string bad = Path.Combine(dir, "bad.awm"), kept = Path.Combine(dir, "bad.csv");
            File.WriteAllText(bad, "<Mission><WayPoint>");
            File.WriteAllText(kept, "kept");
            // Malformed XML must be reported without overwriting an existing CSV of the same name.
            Assert.Contains("Exception caught when loading the xml file", Run("-i", bad));
            Assert.Equal("kept", File.ReadAllText(kept));

            // The input is also missing here, yet the expected message is the one for the
            // unparsable -r value.
            Assert.Contains("AWM2CSV Tool: Could not convert string `maybe'", Run("-i", missing, "-r", "maybe"));
        }
    }
}
