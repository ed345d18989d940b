using System;
using System.Configuration;
using System.Xml;

namespace com.velsatro.util.xml
{
	/// <summary>
	/// configファイル操作クラス
	/// </summary>
	public class ConfigXML
	{
		/// <summary>
		/// ConfigXML
		/// </summary>
		public ConfigXML(string app)
		{
			// アプリケーション名セット
			fileName = app+".exe.config";

			// xmlファイルをロードする
			// A malformed file is passed on to the caller. The file name is relative to the
			// current directory.
			xmlDoc.Load (fileName);
		}

		/// <summary>
		/// SetConfig
		/// </summary>
		public void SetConfig(string cfgKey, string cfgValue){
			// This only rewrites existing add entries whose key matches. An unknown key is
			// silently dropped, and no entry is ever added.
			foreach (XmlNode xn in xmlDoc.SelectSingleNode("/configuration/appSettings")){
				if(xn.Name.Equals("add")){
					if(xn.Attributes.GetNamedItem("key").Value.Equals(cfgKey)){
						xn.Attributes.GetNamedItem("value").Value=cfgValue;
					}
				}
			}
		}

		/// <summary>
		/// 指定キーの値を取得
		/// </summary>
		/// <param name="cfgKey"></param>
		/// <returns></returns>
		public static String GetConfig(String cfgKey){
			AppSettingsReader settingsReader = new AppSettingsReader();
			// This reads the settings loaded by the configuration system, not the document above,
			// so values saved through Save are read back on the next run.
			return (String)settingsReader.GetValue(cfgKey, typeof(String));
		}

		/// <summary>
		/// Save
		/// </summary>
		public void Save(){
			xmlDoc.Save (fileName);		
		}

		// xmlドキュメント
		private XmlDocument xmlDoc=new XmlDocument();
		// アプリケーション名
		private string fileName="";
	}
}
