/*
 * Provides a log file that is opened on the first write, with every write appended and flushed,
 * and a frame rate counter averaged over 20 updates.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace BrikWars
{
    /// <summary>
    /// utility for writing out data to disk or statistics
    /// </summary>
    public static class DebugLog
    {
        private static StreamWriter Writer;
        private static FileStream OutputFile;

        /// <summary>
        /// The first call creates BW_&lt;machine name&gt;.log in the working directory, replacing
        /// any earlier file, and writes a header. Every call writes one line and flushes it, so it
        /// is on disk at once.
        /// </summary>
        public static void Write(object output)
        {
            if (OutputFile == null)
            {
                string mName = "BW_" + Environment.MachineName + ".log";
                OutputFile = File.Create(mName);
                Writer = new StreamWriter(OutputFile);
                Writer.WriteLine("BrikWars PC Game");
                Writer.WriteLine("================");
                Writer.WriteLine(DateTime.Now.ToString("dd MMM yyyy : hh:mm:ss.fff"));
                Writer.WriteLine(Environment.MachineName);
                Writer.WriteLine(Environment.OSVersion);
                Writer.WriteLine("CPU cores:" + Environment.ProcessorCount);
            }
            Writer.WriteLine(output);
            Writer.Flush();
        }
        public static void Close()
        {
            if (OutputFile != null)
            {
                OutputFile.Close();
            }
        }
    }
    public class FPSCalculator
    {
        TimeSpan totalElapsed = new TimeSpan();
        int counter = 0;
        int fps = 0;
        public int FPS { get { return fps; } }
        public void Update(GameTime gameTime)
        {
            counter++;
            totalElapsed += gameTime.ElapsedRealTime;
            if (counter == 20)
            {
                // FPS is 20 divided by the real time those 20 updates took, truncated, so 20
                // frames in 0.45 s gives 44.
                fps = (int)((counter / totalElapsed.TotalSeconds));
                counter = 0;
                totalElapsed = new TimeSpan(0);
            }
        }
    }
}
