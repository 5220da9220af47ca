/*
 * Converts a DJI waypoint mission between its XML form (.awm) and a comma-separated table, in
 * either direction. Main parses the command line with Mono.Options and fills in a default output
 * path by swapping the input's extension. It then calls AWM2CSV or CSV2AWM. AWM2CSV reads every
 * WayPoint element into an array before it creates the output, while CSV2AWM streams rows straight
 * into an XML writer and takes element names from the header row. Each converter reports progress
 * and most failures on the console and returns, and anything it lets escape is caught in Main.
 */
using Mono.Options;
using System;
using System.Globalization;
using System.Xml;
using System.IO;
using System.Linq;

namespace Export_DJI_Waypoints
{
    /// <summary>
    /// Export the DJI uav routine files: Read and Write
    /// </summary>
    class Export_DJI_Waypoints
    {
        /// <summary>
        /// Prints the usage text and then each option's description as registered in Main's
        /// OptionSet.
        /// </summary>
        static void ShowHelp(OptionSet p)
        {
            Console.WriteLine("Usage: AWM2CSV -i input_file_path [-o output_file_path] [-r true/false] [-h]");
            Console.WriteLine("This script is to convert a DJI UAV flight file (*.awm) into a csv file, or vice versa");
            Console.WriteLine("If no output file is assigned, then the program will automatically generate the resultant file (with different extension) in the same folder");
            Console.WriteLine("Author: Jordan Miller; Example University; Ottawa, Canada; jmiller@example.com");
            Console.WriteLine();
            Console.WriteLine("Options:");
            p.WriteOptionDescriptions(Console.Out);
        }
        /// <summary>
        /// Reads every WayPoint element of the XML mission at str_path and prints each one, then
        /// writes a header line plus one CSV line per waypoint to str_Output.
        /// </summary>
        static void AWM2CSV(string str_path, string str_Output)
        {
            /// Check if the input file exist; 
            if (!File.Exists(str_path))
            {
                Console.WriteLine("++The input xml file does not exist; program is going to exit \n");
                return;
            }

            ///Load the way points into the xml tool 
            XmlDataDocument xmldoc = new XmlDataDocument();
            // With no resolver, external references such as DTDs or entities are not fetched while
            // loading.
            xmldoc.XmlResolver = null;
            XmlNodeList xmlnode;

            int i = 0;
            string str = null;
            FileStream fs = null;

            /// Step 1
            try
            {
                fs = new FileStream(str_path, FileMode.Open, FileAccess.Read);
                // A load failure, such as malformed XML or an unreadable file, is reported and
                // ends the conversion before any output file exists.
                xmldoc.Load(fs);
            }

            catch (Exception e)
            {
                Console.WriteLine("{0} Exception caught when loading the xml file. \nThe program is going to exit.", e);
                return;
            }

            /// Step 2
            /// Loading all the sub trees, and check the number of way points
            xmlnode = xmldoc.GetElementsByTagName("WayPoint");
            // WayPoint elements are matched by name anywhere in the document, not only under the
            // root, and are returned in document order.
            Console.WriteLine("++Have loaded the file and found {0} waypoints\n", xmlnode.Count);

            /// Step 3
            Waypoint[] Waypoints_array = new Waypoint[xmlnode.Count];
            // The array is sized from the element count, so CSV line i+1 (after the header)
            // corresponds to the i-th WayPoint element.
            for (i = 0; i <= xmlnode.Count - 1; i++)
            {
                ///Organize into the waypoints struct and record
                xmlnode[i].ChildNodes.Item(0).InnerText.Trim();
                // Child elements not named in the switch are ignored, and a field whose element is
                // absent keeps the value of a freshly constructed Waypoint.
                Waypoint Single_WP = new Waypoint { };

                for (int x = 0; x < xmlnode[i].ChildNodes.Count; x++)
                {
                    str = xmlnode[i].ChildNodes.Item(x).Name;

                    switch (str)  //this is a string switch
                    {
                        case "Latitude":
                            // Invariant culture means "45.5" parses with a dot on any machine
                            // locale. Empty or non-numeric text throws FormatException, which
                            // escapes to Main's catch and stops the run before the CSV writer is
                            // ever created.
                            Single_WP.Latitude = Convert.ToDouble(xmlnode[i].ChildNodes.Item(x).InnerText.Trim(), CultureInfo.InvariantCulture); break;
                        case "Longitude":
                            Single_WP.Longitude = Convert.ToDouble(xmlnode[i].ChildNodes.Item(x).InnerText.Trim(), CultureInfo.InvariantCulture); break;
                        case "Altitude":
                            Single_WP.Altitude = Convert.ToDouble(xmlnode[i].ChildNodes.Item(x).InnerText.Trim(), CultureInfo.InvariantCulture); break;
                        case "Speed":
                            Single_WP.Speed = Convert.ToDouble(xmlnode[i].ChildNodes.Item(x).InnerText.Trim(), CultureInfo.InvariantCulture); break;
                        case "HoldTime":
                            Single_WP.HoldTime = Convert.ToDouble(xmlnode[i].ChildNodes.Item(x).InnerText.Trim(), CultureInfo.InvariantCulture); break;
                        case "Period":
                            Single_WP.Period = Convert.ToDouble(xmlnode[i].ChildNodes.Item(x).InnerText.Trim(), CultureInfo.InvariantCulture); break;
                        case "RepeatDistance":
                            Single_WP.RepeatDistance = Convert.ToDouble(xmlnode[i].ChildNodes.Item(x).InnerText.Trim(), CultureInfo.InvariantCulture); break;
                        case "RepeatTime":
                            Single_WP.RepeatTime = Convert.ToDouble(xmlnode[i].ChildNodes.Item(x).InnerText.Trim(), CultureInfo.InvariantCulture); break;
                        case "StartDelay":
                            Single_WP.StartDelay = Convert.ToDouble(xmlnode[i].ChildNodes.Item(x).InnerText.Trim(), CultureInfo.InvariantCulture); break;
                        case "TimeLimit":
                            Single_WP.TimeLimit = Convert.ToDouble(xmlnode[i].ChildNodes.Item(x).InnerText.Trim(), CultureInfo.InvariantCulture); break;
                        case "YawDegree":
                            Single_WP.YawDegree = Convert.ToDouble(xmlnode[i].ChildNodes.Item(x).InnerText.Trim(), CultureInfo.InvariantCulture); break;
                        case "TurnMode":
                            // TurnMode is the only field kept as text rather than parsed as a
                            // number.
                            Single_WP.TurnMode = xmlnode[i].ChildNodes.Item(x).InnerText.Trim(); break;
                    }
                }

                Waypoints_array[i] = Single_WP;
                Console.WriteLine("WayPoint {0}:Latitude, Longitude, Altitude, Speed, TimeLimit, YawDegree, HoldTime, StartDelay, Period, RepeatTime, RepeatDistance, TurnMode\n", i);
                Console.WriteLine(Single_WP.Waypoint_string);
            }
            Console.WriteLine("++Successfully read and organize the way points\n");


            /// Write useful waypoints into a CSV file
            StreamWriter sw = new StreamWriter(str_Output);

            // These column names, with spaces removed, become the element names when CSV2AWM
            // converts the file back.
            sw.WriteLine("Latitude, Longitude, Altitude, Speed, TimeLimit, YawDegree, HoldTime, StartDelay, Period, RepeatTime, RepeatDistance, TurnMode");
            for (int n = 0; n < Waypoints_array.GetLength(0); n++)
            {
                sw.WriteLine(string.Format(Waypoints_array[n].Waypoint_string));
            }
            // Closing flushes the buffered lines to the file.
            sw.Close();

            Console.WriteLine("++Successfully write the output CSV file\n");
        }

        /// <summary>
        /// Reads a comma-separated file whose first line is a header, and writes a Mission root
        /// with one WayPoint element per remaining line and one child element per column.
        /// </summary>
        static void CSV2AWM(string str_path, string str_Output)
        {
            string[][] Waypoints_string = null;
            /// Step 1: check the existing of the input file and load it
            if (!File.Exists(str_path))
            {
                Console.WriteLine("++The input csv file does not exist; program is going to exit \n");
                return;
            }

            try
            {
                // Each line is split on every comma with no quote handling, so a value containing
                // a comma becomes two columns. Example: "45.1, -75.7" gives ["45.1", " -75.7"].
                Waypoints_string = File.ReadLines(str_path).Select(x => x.Split(',')).ToArray();
            }
            catch
            {
                Console.WriteLine("++Fail to load the csv file; program is going to exit \n");
                return;
            }
            // The count excludes the header line.
            Console.WriteLine("++Have loaded the csv file and found {0} waypoints\n", Waypoints_string.Length - 1);

            /// Step 2: Write into a xml file
            try
            {
                // The using block disposes the writer, so the file is closed even when writing
                // throws. The catch then reports the failure and leaves whatever was already
                // written.
                using (XmlTextWriter wrt_xml = new XmlTextWriter(str_Output, null))
                {
                    wrt_xml.Formatting = Formatting.Indented;
                    wrt_xml.WriteStartDocument();
                    /// Write root nodes
                    wrt_xml.WriteStartElement("Mission");


                    ///Write each waypoint
                    for (int i = 1; i < Waypoints_string.Length; i++)
                    {
                        wrt_xml.WriteStartElement("WayPoint");
                        ///Write each entry into the WP
                        for (int n = 0; n < Waypoints_string[i].Length; n++)
                        {
                            // Column n's header names the element and its value becomes the text,
                            // both with every space removed. For example, header " Longitude" and
                            // value " -75.7" give <Longitude>-75.7</Longitude>. A row with more
                            // columns than the header indexes past the header array and throws,
                            // ending in the catch below.
                            wrt_xml.WriteElementString(Waypoints_string[0][n].Replace(" ", string.Empty), Waypoints_string[i][n].Replace(" ", string.Empty));
                        }
                        wrt_xml.WriteEndElement();
                    }
                    // Closes Mission, and WriteEndDocument then closes any element still left
                    // open.
                    wrt_xml.WriteEndElement();
                    wrt_xml.WriteEndDocument();
                }
            }
            catch
            {
                Console.WriteLine("++Fail to write the xml file; program is going to exit \n");
                return;
            }

            Console.WriteLine("++Have successfully written the waypoints into the xml file \n");
            return;

        }

        /// <summary>
        /// Parses the options, resolves the output path, and dispatches to exactly one converter.
        /// </summary>
        static void Main(string[] args)
        {

            string str_path = "";
            string str_Output = "";
            bool bReverse = false;
            bool show_help = false;

            // Options ending in = require a value. The value of -r is converted to bool by the
            // option library, so a non-boolean text raises OptionException. The "<>" entry
            // receives each argument that matches no option, and any such argument turns on help.
            var p = new OptionSet() {
                { "i|input=", "the {INPUT} path of the DJI UAV flight log file (*.awm)",
                  v => str_path = v },
                { "o|ouptut=", "the {OUTPUT} path of the generated CSV file of the ways points",
                  v => str_Output = v },
                { "r|reverse=", "Indicate it is the reverse procedure by inputing the CSV and need to convert to a AWM file, \n Need to switch the input/output data format when it is true.[default is {false}]",
                   (bool v) => bReverse = v },
                { "h|help",  "show this message and exit",
                  v => show_help = v != null },
                 { "<>", "No input parameters, will exit",
                  v => show_help = true },
            };

            try {p.Parse(args);
                // An empty argument list never reaches the "<>" handler, so that case is checked
                // separately here.
                if (args.Length == 0) { show_help = true; }
            }
            catch (OptionException e) {
                // Reached for malformed options, such as -i with no value or -r with a non-boolean
                // value. Nothing is converted in this case.
                Console.Write("AWM2CSV Tool: ");
                Console.WriteLine(e.Message);
                Console.WriteLine("Try `AWM2CSV --help' for more information.");
                return;
            }

            if (show_help)
            {
                ShowHelp(p);
                return;
            }

            //When no output is assigned, a file is assigned in the same folder
            if (str_Output == "")
            {
                // Example: input C:\data\mission.awm with no -o gives C:\data\mission.csv, and
                // with -r true an input of mission.csv gives mission.awm.
                if (bReverse)
                    str_Output = Path.ChangeExtension(str_path, ".awm");
                else
                    str_Output = Path.ChangeExtension(str_path, ".csv");
                Console.WriteLine("++No given output path, a file will write to the same folder: {0}\n", str_Output);
            }

            try
            { 
                // The surrounding catch takes anything the converters let escape, such as a
                // FormatException from a bad number or an IO error from creating the CSV writer.
                if (!bReverse)
                    AWM2CSV(str_path, str_Output);
                else
                    CSV2AWM(str_path, str_Output);
            }
            catch
            {
                Console.WriteLine("++ Error in processing, will exit the program");
            }


        }

    }
}
