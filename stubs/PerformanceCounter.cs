// Windows のパフォーマンスカウンタの代替 (stand-in): Windows 以外では Mono の PerformanceCounter が
// 使えないため、FormCPU が読む 3 つのカウンタをこのマシンの /proc/stat と /proc/meminfo から求める。
// FormCPU が使うメンバのみ。
using System.ComponentModel;
using System.IO;

namespace System.Diagnostics
{
	/// <summary>
	/// PerformanceCounter (stand-in)
	/// </summary>
	public class PerformanceCounter : ISupportInitialize
	{
		public string CategoryName;
		public string CounterName;
		public string InstanceName;
		public string MachineName;

		public void BeginInit(){}
		public void EndInit(){}

		/// <summary>
		/// カウンタの値を取得
		/// </summary>
		public float NextValue(){
			// MachineName and InstanceName are ignored here, and the local machine's totals are
			// always read, whereas the .NET class queries the named machine and instance.
			switch(CategoryName + "/" + CounterName){
				case "Processor/% Processor Time":
					// 前回の呼び出しからのビジー時間の割合 (初回は 0)
					string[] f = File.ReadAllLines("/proc/stat")[0].Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
					long total = 0;
					for(int i = 1; i <= 8; i++){
						total += long.Parse(f[i]);
					}
					long idle = long.Parse(f[4]) + long.Parse(f[5]);
					float value = (lastTotal == 0 || total == lastTotal) ? 0 : 100f * (1 - (float)(idle - lastIdle) / (total - lastTotal));
					lastTotal = total;
					lastIdle = idle;
					return value;
				case "Memory/Committed Bytes":
					return meminfo("Committed_AS") * 1024f;
				case "Memory/Available MBytes":
					return meminfo("MemAvailable") / 1024;
			}
			throw new InvalidOperationException(CategoryName + "/" + CounterName);
		}

		// /proc/meminfo の値 (kB)
		private static long meminfo(string key){
			foreach(string line in File.ReadAllLines("/proc/meminfo")){
				if(line.StartsWith(key + ":")){
					return long.Parse(line.Substring(key.Length + 1).Trim().Split(' ')[0]);
				}
			}
			throw new InvalidOperationException(key);
		}

		private long lastTotal;
		private long lastIdle;
	}
}
