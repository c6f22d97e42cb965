/*
 * Holds per-clip settings (author, web address, text speed-up, source type and scale) and writes
 * them as child elements of a ConfigProperties root in config.xml inside a given folder.
 */
namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    using System.IO;
    using Obnovik.PCPlugin.Util;

	public class EclipConfig
	{
		public const string TAG_AUTHOR = "author";
		public const string TAG_WEBADDR = "webaddr";
		public const string TAG_TEXT_SPEEDUP = "text_speedup";
		public const string TAG_FROM_TYPE = "fromtype";
		public const string TAG_SCALE = "scale";

		/// <summary>
		/// Defaults used by the three-argument constructor.
		/// </summary>
		public const string DEFAULT_FROM_TYPE="0";
		public const string DEFAULT_SCALE="1.0";

		private const string FILE_NAME="config.xml";
		private const string CONFIG_HEAD = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n<ConfigProperties />";

		private const string CONFIG_ROOT = @"/ConfigProperties";
		private const string CONFIG_XMLNS = @"http://schemas.example/handwriting/2012/05/eclip/Config/1.0";
		private const string ATTR_XMLNS = @"xmlns";

		private string _Author;
		private string _WebAddr;
		private string _TextSpeedUp;
		private string _Class;
		private string _FromType;
		private string _Scale;

		public EclipConfig()
		{
		}

		public EclipConfig(string author, string webAddr, string textSpeedUp)
			: this(author, webAddr, textSpeedUp, DEFAULT_FROM_TYPE, DEFAULT_SCALE)
		{
		}

		public EclipConfig(string author, string webAddr, string textSpeedUp, string fromType, string scale)
		{
			this._Author = author;
			this._WebAddr = webAddr;
			this._TextSpeedUp = textSpeedUp;
			this._FromType = fromType;
			this._Scale = scale;
		}

		public string Author
		{
			get
			{
				return this._Author;
			}
			set
			{
				this._Author = value;
			}
		}

		public string WebAddr
		{
			get
			{
				return this._WebAddr;
			}
			set
			{
				this._WebAddr = value;
			}
		}

		public string TextSpeedUp
		{
			get
			{
				return this._TextSpeedUp;
			}
			set
			{
				this._TextSpeedUp = value;
			}
		}

		/// <summary>
		/// Not written by Save, so it never reaches config.xml.
		/// </summary>
		public string Class
		{
			get
			{
				return this._Class;
			}
			set
			{
				this._Class = value;
			}
		}

		public string FromType
		{
			get
			{
				return this._FromType;
			}
			set
			{
				this._FromType = value;
			}
		}

		public string Scale
		{
			get
			{
				return this._Scale;
			}
			set
			{
				this._Scale = value;
			}
		}


        /// <summary>
        /// Creates the file with its header when it is missing, then inserts the five values under
        /// /ConfigProperties in this order. The root's xmlns attribute is set last through
        /// XmlHelper.Update.
        /// </summary>
        public void Save(string path)
		{
			string file = Path.Combine(path, FILE_NAME);

            this.CreateConfigtXML(file);

			XmlHelper.Insert(file, CONFIG_ROOT, TAG_SCALE, "", this.Scale);
			XmlHelper.Insert(file, CONFIG_ROOT, TAG_AUTHOR, "", this.Author);
			XmlHelper.Insert(file, CONFIG_ROOT, TAG_TEXT_SPEEDUP, "", this.TextSpeedUp);
			XmlHelper.Insert(file, CONFIG_ROOT, TAG_WEBADDR, "", this.WebAddr);
			XmlHelper.Insert(file, CONFIG_ROOT, TAG_FROM_TYPE, "", this.FromType);
			XmlHelper.Update(file, CONFIG_ROOT, ATTR_XMLNS, CONFIG_XMLNS);
		}

		/// <summary>
		/// An existing file is left untouched; only a missing one gets the declaration and empty
		/// root.
		/// </summary>
		private void CreateConfigtXML(string filename)
		{
			if (!File.Exists(filename))
			{
				StreamWriter sw = new StreamWriter(filename);
				sw.WriteLine(CONFIG_HEAD);
				sw.Close();
			}
		}
    }
}
