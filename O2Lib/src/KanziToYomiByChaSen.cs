/*
 * Converts a batch of strings by running the executable at filePath as a child process. The inputs
 * are written to its standard input through the base class's AsyncInput, and its output is read
 * line by line, giving one result per EOS marker. Each other line must have three tab-separated
 * fields, as requested by the format argument. The second field is used, or the first when the
 * second is empty or the third equals a fixed tag. Whatever happens, the process is closed, waited
 * for briefly and killed if it is still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace O2Lib
{
    public class KanziToYomiByChaSen : KanziToYomiBase
    {
        /// <summary>
        /// Matches a surface field, a possibly empty reading field and a tag field. The anchors
        /// reject lines with more or fewer tabs.
        /// </summary>
        private static Regex regex = new Regex("^([^\t]+)\t([^\t]*)\t([^\t]+)$", RegexOptions.Compiled);

        private readonly string filePath;

        public KanziToYomiByChaSen(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");
            this.filePath = filePath;
        }

        protected override string[] ToYomiImpl(string[] inputs)
        {
            string[] outputs;
            using (var process = NewProcess())
            {
                try
                {
                    process.StartInfo.FileName = this.filePath;
                    process.StartInfo.Arguments = "-F %m\\t%y\\t%U(%P-)\\n";
                    process.Start();
                    // This is set after Start because a process's priority can only be changed
                    // once it is running.
                    process.PriorityClass = ProcessPriorityClass.BelowNormal;

                    AsyncInput(process.StandardInput, inputs);

                    var results = new List<string>();
                    var result = new StringBuilder();
                    while (true)
                    {
                        var line = process.StandardOutput.ReadLine();
                        // At end of stream, any text after the last EOS is dropped.
                        if (line == null)
                        {
                            outputs = results.ToArray();
                            break;
                        }

                        if (line == "EOS")
                        {
                            results.Add(result.ToString());
                            result.Remove(0, result.Length);
                        }
                        else
                        {
                            var match = regex.Match(line);
                            if (match.Success == false)
                            {
                                // Any line that does not parse aborts the whole batch, and the
                                // finally block still stops the process.
                                throw new Exception();
                            }
                            var reading = match.Groups[2].Value;
                            if (match.Groups[3].Value == "記号-アルファベット" || reading.Length == 0)
                            {
                                result.Append(match.Groups[1].Value);
                            }
                            else
                            {
                                result.Append(reading);
                            }
                        }
                    }
                }
                finally
                {
                    try
                    {
                        process.StandardOutput.Close();
                        // Waits at most 1000 ms; a process still alive after that is killed below.
                        process.WaitForExit(1000);
                    }
                    finally
                    {
                        if (process.HasExited == false)
                        {
                            process.Kill();
                        }
                    }
                }
            }

            return outputs;
        }
    }
}
