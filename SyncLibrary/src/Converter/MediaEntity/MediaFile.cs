/*
 * Holds facts about one media file on disk, such as its formats, timing, frame size and conversion
 * range. Only the constructor checks anything: it requires a non-empty path to an existing file.
 * Every other value is filled in from outside through plain properties.
 */
using System;
using System.IO;


namespace SyncLibrary.Converter.MediaEntity
{
	public class MediaFile
	{
		#region Private Fields

		private MediaTypeEnum _mediaType;
		private String _path;
		private TimeSpan _duration;
		private Double _bitRate;
		private Double _videoBitRate;
		private Double _audioBitRate;
		/// <summary>
		/// Raw strings start empty rather than null. Numbers start at zero, and the format and
		/// media type enums start at zero, which is Unknown.
		/// </summary>
		private String _rawAudioFormat = "";
		private MediaFormatEnum _audioFormat;
		private String _rawVideoFormat = "";
		private MediaFormatEnum _videoFormat;
		/// <summary>
		/// Height and Width are zero until set, and nothing checks that they are positive.
		/// </summary>
		private Int32 _height;
		private Int32 _width;
		private String _rawInfo = "";
		private Double _frameRate;
		private Int64 _totalFrames;
		private Int64 _samplingRate;

		private String _sar = "";
		private String _dar = "";

		private String _imagePath = "";
		/// <summary>
		/// This is set to false on construction, and afterwards only the InfoGathered setter
		/// changes it, so callers mark when the details have been filled in.
		/// </summary>
		private Boolean _infoGathered;
		private Double _convertStart;
		private Double _convertLength;
		private Int64 _fileLength;
		private String _videoResolution = "";
		#endregion Private Fields

		#region Public Constructor

		/// <summary>
		/// For an empty or missing path this throws a plain System.Exception, so no object is ever
		/// created for a bad file.
		/// </summary>
		public MediaFile(String path)
		{
			_path = path;
			Initialize();
		}
		#endregion Public Constructor

		#region Private Methods

		private void Initialize()
		{
			_infoGathered = false;
			// Emptiness is checked before existence, so a null or empty path gets its own message
			// instead of the "does not exist" one.
			if (String.IsNullOrEmpty(Path))
			{
				throw new Exception("Media file Path not set or empty.");
			}
			if (!File.Exists(Path))
			{
				throw new Exception("The Media file " + Path + " does not exist.");
			}
		}
		#endregion Private Methods

		#region Public Properties

		public MediaTypeEnum MediaType
		{
			get { return _mediaType; }
			set { _mediaType = value; }
		}

		/// <summary>
		/// The setter does not rerun the checks, so a path set later may be empty or point to no
		/// file.
		/// </summary>
		public String Path
		{
			get { return _path; }
			set { _path = value; }
		}

		public TimeSpan Duration
		{
			get { return _duration; }
			set { _duration = value; }
		}

		public Double BitRate
		{
			get { return _bitRate; }
			set { _bitRate = value; }
		}

		public Double VideoBitRate
		{
			get { return _videoBitRate; }
			set { _videoBitRate = value; }
		}

		public Double AudioBitRate
		{
			get { return _audioBitRate; }
			set { _audioBitRate = value; }
		}

		public String RawAudioFormat
		{
			get { return _rawAudioFormat; }
			set { _rawAudioFormat = value; }
		}

		public MediaFormatEnum AudioFormat
		{
			get { return _audioFormat; }
			set { _audioFormat = value; }
		}

		public String RawVideoFormat
		{
			get { return _rawVideoFormat; }
			set { _rawVideoFormat = value; }
		}

		public MediaFormatEnum VideoFormat
		{
			get { return _videoFormat; }
			set { _videoFormat = value; }
		}

		public Int32 Height
		{
			get { return _height; }
			set { _height = value; }
		}

		public Int32 Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public Double FrameRate
		{
			get { return _frameRate; }
			set { _frameRate = value; }
		}

		public Int64 TotalFrames
		{
			get { return _totalFrames; }
			set { _totalFrames = value; }
		}

		/// <summary>
		/// How far a GIF made from this file is scaled down.
		/// </summary>
		public Int32 GifQualityType { get; set; }

		public String RawInfo
		{
			get { return _rawInfo; }
			set { _rawInfo = value; }
		}

		public Int64 SamplingRate
		{
			get { return _samplingRate; }
			set { _samplingRate = value; }
		}

		public String SAR
		{
			get { return _sar; }
			set { _sar = value; }
		}

		public String DAR
		{
			get { return _dar; }
			set { _dar = value; }
		}

		public Boolean InfoGathered
		{
			get { return _infoGathered; }
			set { _infoGathered = value; }
		}

		public Double ConvertStart
		{
			get { return _convertStart; }
			set { _convertStart = value; }
		}

		public Double ConvertLength
		{
			get { return _convertLength; }
			set { _convertLength = value; }
		}

		public String ImagePath
		{
			get { return _imagePath; }
			set { _imagePath = value; }
		}

		public Int64 FileLength
		{
			get { return _fileLength; }
			set { _fileLength = value; }
		}

		public String VideoResolution
		{
			get { return _videoResolution; }
			set { _videoResolution = value; }
		}
		#endregion Public Properties
	}
}
