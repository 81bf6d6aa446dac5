/*
 * Converts text to readings by running an external executable. Each call starts a new process,
 * writes the inputs to its standard input asynchronously and collects one output line per reading,
 * then closes output and makes sure the process ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using FrozenLib.IO;

namespace O2Lib{
	public class KanziToYomiByImm : KanziToYomiBase{
		readonly string exePath;

		public static KanziToYomiByImm CreateDefault(){
			return new KanziToYomiByImm((string)LocalPath.MainModule.Parent["res"]["KanziToYomi.exe"]);
		}
		
		public KanziToYomiByImm(string exePath){
			if(exePath == null) throw new ArgumentNullException("exePath");
			
			this.exePath = exePath;
		}

		public string ToYomi(string src){
			return ToYomi(new[]{src})[0];
		}

		protected override string[] ToYomiImpl(string[] inputs){
			using(var proc = NewProcess()){
				try{
					proc.StartInfo.FileName = exePath;
					proc.Start();
					// The priority can only be set after Start, once the process exists.
					proc.PriorityClass = ProcessPriorityClass.BelowNormal;

					AsyncInput(proc.StandardInput, inputs);

					var readings = new List<string>();
					while(true){
						var line = proc.StandardOutput.ReadLine();
						// Reading stops at end of stream, or at an empty line once as many lines
						// as inputs have been read. For 2 inputs, outputs "a", "", "b", "" give
						// ["a","","b"]: the first empty line is kept because only one line has
						// been read.
						if(line == null || (readings.Count == inputs.Length && line.Length == 0)) break;
						readings.Add(line);
					}

					return readings.ToArray();
				}finally{
					try{
						proc.StandardOutput.Close();
						proc.WaitForExit(1000);
					}finally{
						// If the process has not exited within one second of closing its output,
						// it is killed.
						if(!proc.HasExited) proc.Kill();
					}
				}
			}
		}
	}
}
