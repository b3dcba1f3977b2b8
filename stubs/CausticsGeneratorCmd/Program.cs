// Stand-in for the external renderer CausticsGeneratorCmd.exe. It draws no caustics: it reads the
// arguments the GUI passes, prints the progress and saving lines the GUI reads and, with --bmp,
// writes each frame as a plain image of the background colour.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace CausticsGeneratorCmd
{
    /// <summary>
    /// Accepts only the listed value options plus the --bmp and --verbose flags, then prints four
    /// progress lines for each frame from --start to --end. With --bmp it also writes a 24-bit BMP
    /// filled with the background colour, whose channels are given as 0 to 1 fractions. The file
    /// name comes from expanding %d or %0Nd in the -o pattern, so CausticsRender_%03d and frame 7
    /// give CausticsRender_007.bmp. Bad arguments, numbers or file errors print "Error:" and return
    /// 1. Setting CAUSTICS_STUB_ASK_SERIAL makes it ask for a serial and always fail.
    /// </summary>
    internal static class Program
    {
        private static readonly string[] ValueOptions =
        {
            "--length", "--width", "--height", "--resolution", "--bg_red", "--bg_green", "--bg_blue",
            "--start", "--end", "--depth", "--intensity", "--amp_filter", "--freq_filter", "--time_filter",
            "--antialias", "-o"
        };

        public static int Main(string[] args)
        {
            if (Environment.GetEnvironmentVariable("CAUSTICS_STUB_ASK_SERIAL") != null)
            {
                Console.WriteLine("Enter serial: ");
                Console.ReadLine();
                Console.WriteLine("Invalid serial");
                return 1;
            }

            try
            {
                bool saveBmp = false;
                Dictionary<string, string> values = new Dictionary<string, string>();
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "--bmp")
                    {
                        saveBmp = true;
                    }
                    else if (args[i] == "--verbose")
                    {
                    }
                    else if (Array.IndexOf(ValueOptions, args[i]) >= 0)
                    {
                        if (i + 1 >= args.Length)
                        {
                            throw new ArgumentException("missing value for " + args[i]);
                        }
                        values[args[i]] = args[++i];
                    }
                    else
                    {
                        throw new ArgumentException("unknown argument " + args[i]);
                    }
                }

                int width = (int)Number(values, "--width", 256);
                int height = (int)Number(values, "--height", 256);
                int start = (int)Number(values, "--start", 1);
                int end = (int)Number(values, "--end", start);
                byte red = Channel(Number(values, "--bg_red", 0));
                byte green = Channel(Number(values, "--bg_green", 0));
                byte blue = Channel(Number(values, "--bg_blue", 0));
                string pattern = values.ContainsKey("-o") ? values["-o"] : "CausticsRender_%03d";

                for (int frame = start; frame <= end; frame++)
                {
                    for (int percent = 25; percent <= 100; percent += 25)
                    {
                        Console.WriteLine("Progress: " + percent + "%");
                    }
                    if (saveBmp)
                    {
                        string fileName = Regex.Replace(pattern, @"%0?(\d*)d", m => frame.ToString("D" + (m.Groups[1].Value == "" ? "1" : m.Groups[1].Value))) + ".bmp";
                        WriteBmp(fileName, width, height, red, green, blue);
                        Console.WriteLine("Saving: '" + fileName + "'");
                    }
                }
                return 0;
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IOException || e is UnauthorizedAccessException)
            {
                Console.WriteLine("Error: " + e.Message);
                return 1;
            }
        }

        private static double Number(Dictionary<string, string> values, string option, double defaultValue)
        {
            if (!values.ContainsKey(option))
            {
                return defaultValue;
            }
            double value;
            if (!double.TryParse(values[option], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("not a number for " + option + ": " + values[option]);
            }
            return value;
        }

        private static byte Channel(double value)
        {
            return (byte)Math.Round(Math.Min(255, Math.Max(0, value * 255)));
        }

        private static void WriteBmp(string fileName, int width, int height, byte red, byte green, byte blue)
        {
            int rowSize = (width * 3 + 3) / 4 * 4;
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                writer.Write(54 + rowSize * height);
                writer.Write(0);
                writer.Write(54);
                writer.Write(40);
                writer.Write(width);
                writer.Write(height);
                writer.Write((short)1);
                writer.Write((short)24);
                writer.Write(0);
                writer.Write(rowSize * height);
                writer.Write(2835);
                writer.Write(2835);
                writer.Write(0);
                writer.Write(0);
                byte[] row = new byte[rowSize];
                for (int x = 0; x < width; x++)
                {
                    row[x * 3] = blue;
                    row[x * 3 + 1] = green;
                    row[x * 3 + 2] = red;
                }
                for (int y = 0; y < height; y++)
                {
                    writer.Write(row);
                }
            }
        }
    }
}
