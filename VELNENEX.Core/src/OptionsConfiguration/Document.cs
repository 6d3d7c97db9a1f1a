using System;
using System.Linq;
using System.Xml.Linq;
using log4net;
using log4net.Core;

namespace VELNENEX.Core.OptionsConfiguration
{
	/// <summary>
	/// Enforces that private Settings can only contain values that were read and validated from the document
	/// or handed over via the explicit constructor.
	/// <remarks>
	/// Read and Write methods need to be updated when changing anything here.
	/// </remarks>
	/// </summary>
	public class Document
	{
		private const string RootElementName = "OptionsConfig";
		private const string ShowLabControlStatusElementName = "ShowLabControlStatus";

		private readonly XDocument _xDocument;

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private Document(XDocument xDocument)
		{
			_xDocument = xDocument;
		}

		/// <summary>
		/// Read settings file from given file path
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns>a Document containing all information in the file</returns>
		public static Document Load(string filePath)
		{
			// XElement.Load throws on a missing file or malformed XML; no fallback is made here.
			var xDocument = new XDocument(XElement.Load(filePath));
			return new Document(xDocument);
		}

		/// <summary>
		/// This method ensures that each element/option set in the settings are saved to a file.
		/// </summary>
		/// <param name="filePath"></param>
		public void Save(string filePath)
		{
			// Creates missing folders first; a bare file name has an empty directory part and is
			// saved to the working directory.
			var directoryPath = System.IO.Path.GetDirectoryName(filePath);
			if (!string.IsNullOrEmpty(directoryPath)) {
				System.IO.Directory.CreateDirectory(directoryPath);
			}
			_xDocument.Save(filePath);
		}

		/// <summary>
		/// Only options that are set get written, so options left at their default are absent from
		/// the file.
		/// </summary>
		public static Document FromConfiguration(Configuration configuration)
		{
			var root = new XElement(RootElementName);

			WriteOption(configuration.ShowLabControlStatus, root, ShowLabControlStatusElementName);

			var document = new XDocument(root);
			return new Document(document);
		}

		/// <summary>
		/// Return a Configuration containing all data saved in this Document
		/// </summary>
		/// <returns>Settings containing validated options saved in this Document</returns>
		public Configuration Parse()
		{
			// Newlines are stripped so the whole document fits on one log line.
			Log.Debug("Parsing document: " + _xDocument.ToString().Replace("\n", ""));

			var configuration = new Configuration();

			var root = _xDocument.Root;
			// A wrong or missing root yields a Configuration with every option at its default
			// rather than an exception.
			if (root == null || root.Name != RootElementName) {
				Log.Warn("Root not found");
				// No valid root; return the empty Configuration
				return configuration;
			}

			ReadOption(configuration.ShowLabControlStatus, root, ShowLabControlStatusElementName);

			return configuration;
		}

		private static void WriteOption<T>(OptionsItem<T> option, XElement root, string elementName)
		{
			// Skipping unset options keeps the file minimal and lets Parse leave them at their
			// defaults.
			if (option == null || !option.IsSet){return;}

			var element = new XElement(elementName, option.Value);
			root.Add(element);
		}

		/// <summary>
		/// A missing element leaves the option untouched, while an unparsable value resets it and
		/// logs a warning.
		/// </summary>
		private static void ReadOption<T>(OptionsItem<T> option, XElement root, string elementName)
		{
			if (option == null) {
				throw new ArgumentNullException("option");
			}

			var element = root?.Element(elementName);

			if (element == null) {
				return;
			}

			try {
				ReadOption(option, element);
			} catch (Exception e) {
				Log.Warn(string.Format("Value in element '{0}' is invalid or not supported.", element), e);
				option.Reset();
			}
		}

		/// <summary>
		/// Only bool is supported; each other option type needs its own branch here or it is reset
		/// when read.
		/// </summary>
		private static void ReadOption<T>(OptionsItem<T> option, XElement element)
		{
			if(typeof(T) == typeof(bool)){
				var actualOption = (OptionsItem<bool>)(object)option;
				actualOption.Value = ParseBool(element);
			}else{
				throw new NotSupportedException(string.Format("Type {0} not implemented.", typeof(T)));
			}
		}

		/// <summary>
		/// bool.Parse accepts "True" or "False" in any case with surrounding whitespace; anything
		/// else throws and causes a reset.
		/// </summary>
		private static bool ParseBool(XElement element)
		{ 
			return bool.Parse(element.Value);
		}
	}
}
