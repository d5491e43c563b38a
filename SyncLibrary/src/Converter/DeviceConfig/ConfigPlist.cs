/*
 * Keeps media conversion settings in a binary plist on the device, using a local temp copy to move
 * it back and forth. The constructor builds both paths, creates their folders and reads the device
 * copy into the properties. Without a device it does nothing, so the defaults stay.
 * CreateConfigFile writes a new plist locally, replaces the device copy with it and then deletes
 * the local file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IPhoneConnector;
using ToolsHelper;
using System.IO;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using SyncLibrary.Converter.MediaEntity;

namespace SyncLibrary.Converter.DeviceConfig
{
	public class ConfigPlist
	{
		private IPhone ipod;

		/// <summary>
		/// The device copy and the local temp copy share this file name.
		/// </summary>
		private readonly string ConfigName = "calriVioConvertConfig.plist";
		private readonly string DeviceConfigPath = "calriVioConfig";
		/// <summary>
		/// Both paths stay empty when no device is given, and CreateConfigFile relies on the empty
		/// local path to skip writing.
		/// </summary>
		private string configDevicePath = "";
		private string configLocalPath = "";

		public MediaFormatEnum MediaFormat
		{
			get { return _mediaFormat; }
			set { _mediaFormat = value; }
		}

		public bool AutoSize
		{
			get { return _autoSize; }
			set { _autoSize = value; }
		}

		public MediaFormatEnum AudioFormat
		{
			get { return _audioFormat; }
			set { _audioFormat = value; }
		}

		public bool MediaNoConvert
		{
			get { return _mediaNoConvert; }
			set { _mediaNoConvert = value; }
		}

		public bool AudioNoConvert
		{
			get { return _audioNoConvert; }
			set { _audioNoConvert = value; }
		}

		public QualityTypeEnum Quality
		{
			get { return _quality; }
			set { _quality = value; }
		}

		/// <summary>
		/// These defaults apply when no device file exists, or when a key is missing or cannot be
		/// read.
		/// </summary>
		private MediaFormatEnum _mediaFormat = MediaFormatEnum.MPEG4;
		private bool _autoSize = true;
		private MediaFormatEnum _audioFormat = MediaFormatEnum.AAC;
		private bool _mediaNoConvert = false;
		private bool _audioNoConvert = false;
		private QualityTypeEnum _quality = QualityTypeEnum.HighQuality;

		public ConfigPlist(IPhone pod)
		{
			ipod = pod;
			if (ipod != null)
			{
				// Path.Combine uses the host separator, so backslashes are turned into forward
				// slashes for the device path.
				configDevicePath = Path.Combine("/iTunes_Control", DeviceConfigPath).Replace("\\", "/");
				if (!ipod.ItemExists(configDevicePath))
				{
					ipod.CreateDirectory(configDevicePath);
				}
				configDevicePath = Path.Combine(configDevicePath, ConfigName);
				configDevicePath = configDevicePath.Replace("\\", "/");

				configLocalPath = Path.Combine(ToolsHelper.Tool.Tools.GetTempPath(), DeviceConfigPath);
				if (!Directory.Exists(configLocalPath))
				{
					Directory.CreateDirectory(configLocalPath);
				}
				configLocalPath = Path.Combine(configLocalPath, ConfigName);
				// Reading runs only here, once both paths are final, because ParseConfigFile
				// assumes a non-null device.
				ParseConfigFile();
			}
		}

		/// <summary>
		/// Only the four arguments are written; MediaNoConvert and AudioNoConvert are not stored,
		/// and this instance's properties are left unchanged. Enum values are written by name, so
		/// MediaFormatEnum.H264 is stored as "H264".
		/// </summary>
		public void CreateConfigFile(MediaFormatEnum ConvertFormat, bool AutoSize, MediaFormatEnum AudioFormat, QualityTypeEnum Quality)
		{
			Dictionary<String, Object> newPlist = new Dictionary<string, object>();
			Dictionary<String, Object> value = new Dictionary<string, object>();

			value.Add("MediaFormat", ConvertFormat.ToString());
			value.Add("AutoSize", AutoSize);
			value.Add("AudioFormat", AudioFormat.ToString());
			value.Add("Quality", Quality.ToString());

			newPlist.Add("calriVioConvertConfig", value);
			if (!String.IsNullOrEmpty(configLocalPath))
			{
				PListReadWrite.writeBinary(newPlist, configLocalPath);
			}
			if (ipod != null)
			{
				FileInfo fileinfo = new FileInfo(configLocalPath);
				// The device copy is replaced only when a non-empty local file was written, and
				// the old device file is deleted before the copy.
				if (fileinfo.Exists && fileinfo.Length > 0)
				{
					if (ipod.ItemExists(configDevicePath))
					{
						ipod.DeleteFile(configDevicePath);
					}
					ipod.CopyFileToDevice(configLocalPath, configDevicePath);
					// If deleting the temp file fails, the failure is ignored.
					try { File.Delete(configLocalPath); }
					catch { }
				}
			}
			GC.Collect();
		}

		/// <summary>
		/// Copies the device file to the temp path and reads it. Any exception, such as a value of
		/// an unexpected type, is swallowed, and values already set stay as they are.
		/// </summary>
		private void ParseConfigFile()
		{
			if (ipod.ItemExists(configDevicePath))
			{
				ipod.CopyFileFromDevice(configDevicePath, configLocalPath);
				if (File.Exists(configLocalPath))
				{
					try
					{
						Dictionary<String, Object> plist = (Dictionary<String, Object>)PListReadWrite.readPlist(configLocalPath);
						Dictionary<String, Object> value = null;
						if (plist != null && plist.Count > 0)
						{
							if (plist.ContainsKey("calriVioConvertConfig"))
							{
								value = (Dictionary<String, Object>)plist["calriVioConvertConfig"];
							}
							if (value != null && value.Count > 0)
							{
								String stringValue = "";
								if (value.ContainsKey("MediaFormat"))
								{
									// Values are matched in lowercase and by substring, so both
									// "H264" and "video_h264" give H264. Anything not recognised
									// falls back to MPEG4.
									stringValue = value["MediaFormat"].ToString().ToLower();
									LogMessager.WriteDebug(String.Format("Config'MediaFormat is {0}", stringValue));
									if (stringValue.Contains("mpeg4"))
									{
										MediaFormat = MediaFormatEnum.MPEG4;
									}
									else if (stringValue.Contains("h264"))
									{
										MediaFormat = MediaFormatEnum.H264;
									}
									else if (stringValue.Contains("nomediaconvert"))
									{
										MediaFormat = MediaFormatEnum.noMediaConvert;
									}
									else
									{
										MediaFormat = MediaFormatEnum.MPEG4;
									}
								}
								if (value.ContainsKey("AutoSize"))
								{
									try
									{
										// A value that cannot be converted leaves AutoSize
										// unchanged.
										AutoSize = Convert.ToBoolean(value["AutoSize"]);
									}
									catch
									{
									}
								}
								else
								{
									AutoSize = true;
								}
								if (value.ContainsKey("AudioFormat"))
								{
									stringValue = value["AudioFormat"].ToString().ToLower();
									LogMessager.WriteDebug(String.Format("Config'AudioFormat is {0}", stringValue));
									if (stringValue.Contains("aac"))
									{
										AudioFormat = MediaFormatEnum.AAC;
									}
									else if (stringValue.Contains("mp"))
									{
										AudioFormat = MediaFormatEnum.MP;
									}
									else if (stringValue.Contains("noaudiaconvert"))
									{
										AudioFormat = MediaFormatEnum.noAudiaConvert;
									}
									else
									{
										AudioFormat = MediaFormatEnum.AAC;
									}
								}
								if (value.ContainsKey("Quality"))
								{
									stringValue = value["Quality"].ToString().ToLower();
									LogMessager.WriteDebug(String.Format("Config'Quality is {0}", stringValue));
									// Only the two quality names are recognised, so "Normal" or
									// "High" written by CreateConfigFile read back as HighQuality.
									if (stringValue.Contains("highquality"))
									{
										Quality = QualityTypeEnum.HighQuality;
									}
									else if (stringValue.Contains("lowquality"))
									{
										Quality = QualityTypeEnum.LowQuality;
									}
									else
									{
										Quality = QualityTypeEnum.HighQuality;
									}
								}
							}
						}
					}
					catch { }
				}
				else
				{
					LogMessager.WriteDebug(String.Format("local catch file {0} exsit state is {1}", configLocalPath, false));
				}
			}
		}
	}
}
