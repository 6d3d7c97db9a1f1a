/*
 * Converts Configuration objects to and from the XML connection file and writes that file to disk.
 * FromConfiguration builds the XML tree and encrypts the password with PasswordEncryption unless
 * the strategy ignores it. Load reads a file into a Document, and Parse turns it back into a
 * Configuration, rejecting any format version other than the current one. Save creates the target
 * directory and, by default, first copies the existing file to a ".bak" file. Missing required
 * elements and unreadable values surface as DocumentParseException.
 */
using log4net;
using VELNENEX.Core.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Tools.General;
using Version = Tools.General.Version;

namespace VELNENEX.Core.ConnectionConfiguration
{
    public class Document
    {
        /// <summary>
        /// These names define the file format. The root is ConnectionConfig, with version and
        /// active attributes and child elements User, Password, Host, Port and DatabasePath. An
        /// optional History holds HistoryItem elements, each with Host, Port and a time attribute.
        /// Renaming any of these names stops existing files from parsing.
        /// </summary>
        private const string FormatVersionAttributeName = "version";
        private const string IsActiveAttributeName = "active";
        private const string RootElementName = "ConnectionConfig";
        private const string UserElementName = "User";
        private const string PasswordElementName = "Password";
        private const string HostElementName = "Host";
        private const string PortElementName = "Port";
        private const string DatabasePathElementName = "DatabasePath";
        private const string HistoryElementName = "History";
        private const string HistoryItemElementName = "HistoryItem";
        private const string HistoryItemTimeAttributeName = "time";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Written into every new document; Parse accepts only this exact version.
        /// </summary>
        private static readonly Version CurrentFormatVersion = new Version(1, 0);
        private readonly XDocument _xDocument;

        private Document(XDocument xDocument)
        {
            _xDocument = xDocument;
        }

        /// <summary>
        /// With IgnorePassword the Password element is still written, but it is left empty. The
        /// History element is written only when the history array is not null, and an empty array
        /// gives an empty History element.
        /// </summary>
        public static Document FromConfiguration(Configuration configuration,
            PasswordStrategy passwordStrategy = PasswordStrategy.IncludePassword)
        {
            var encryptedPassword = EncryptPassword(configuration.Password, passwordStrategy);

            var userElement = new XElement(UserElementName, configuration.User);
            var passwordElement = new XElement(PasswordElementName, encryptedPassword);
            var hostElement = new XElement(HostElementName, configuration.Host);
            var portElement = new XElement(PortElementName, configuration.Port);
            var databasePathElement = new XElement(DatabasePathElementName, configuration.DatabasePath);
            var rootElement = new XElement(RootElementName, userElement, passwordElement, hostElement, portElement,
                databasePathElement);

            var versionAttribute = new XAttribute(FormatVersionAttributeName, CurrentFormatVersion);
            // XAttribute writes the bool as "true" or "false", which bool.Parse in ParseBool
            // accepts.
            var activeAttribute = new XAttribute(IsActiveAttributeName, configuration.IsActive);
            rootElement.Add(versionAttribute, activeAttribute);

            if (configuration.History != null)
            {
                var historyElement = new XElement(HistoryElementName);
                rootElement.Add(historyElement);

                foreach (var item in configuration.History)
                {
                    var itemHostElement = new XElement(HostElementName, item.Host);
                    var itemPortElement = new XElement(PortElementName, item.Port);
                    // The time is written in round-trip form, which ParseDateTime reads back with
                    // the same DateTime kind.
                    var itemTimeAttribute = new XAttribute(HistoryItemTimeAttributeName, item.Time);

                    var itemElement = new XElement(HistoryItemElementName, itemHostElement, itemPortElement,
                        itemTimeAttribute);
                    historyElement.Add(itemElement);
                }
            }

            var xDocument = new XDocument(rootElement);
            return new Document(xDocument);
        }

        public static Document Load(string filePath)
        {
            // Reads only the root element of the file and wraps it in a new XDocument.
            var xDocument = new XDocument(XElement.Load(filePath));
            return new Document(xDocument);
        }

        /// <summary>
        /// The backup is taken before the file is overwritten, so with the default strategy the
        /// ".bak" file holds the previous contents.
        /// </summary>
        public void Save(string filePath, BackupStrategy backupStrategy = BackupStrategy.SingleNegligibleBackup)
        {
            var directory = Path.GetDirectoryName(filePath);
            Directory.CreateDirectory(directory);
            BackUp(filePath, backupStrategy);
            _xDocument.Save(filePath);
        }

        /// <summary>
        /// Handles only SingleNegligibleBackup, which keeps one ".bak" copy and replaces it on each
        /// save. Any other strategy except None throws, but only when there is an existing file to
        /// back up. A failed copy is only logged, so the save still goes ahead.
        /// </summary>
        private void BackUp(string filePath, BackupStrategy backupStrategy)
        {
            if (backupStrategy == BackupStrategy.None)
                return;

            if (!File.Exists(filePath))
                return;

            if (backupStrategy != BackupStrategy.SingleNegligibleBackup)
                throw new ArgumentOutOfRangeException(nameof(backupStrategy));

            var backupFilePath = $"{filePath}.bak";
            try
            {
                File.Copy(filePath, backupFilePath, true);
            }
            catch (Exception e)
            {
                Log.Error("Creating backup failed", e);
            }
        }

        /// <summary>
        /// The version is checked before any element is looked up, so a file in another format
        /// fails with UnknownFormatException rather than a missing-element error. User, Password,
        /// Host, Port and DatabasePath are required, while History and the active attribute are
        /// optional.
        /// </summary>
        public Configuration Parse(PasswordStrategy passwordStrategy = PasswordStrategy.IncludePassword)
        {
            Log.Debug("Parsing document: " + _xDocument.ToString().Replace("\n", ""));

            var version = ParseFormatVersion();
            if (version != CurrentFormatVersion)
                throw new UnknownFormatException(version);

            var userElement = FindSubElement(UserElementName);
            var passwordElement = FindSubElement(PasswordElementName);
            var hostElement = FindSubElement(HostElementName);
            var portElement = FindSubElement(PortElementName);
            var databasePathElement = FindSubElement(DatabasePathElementName);
            var isActiveAttribute = FindRootAttribute(IsActiveAttributeName);

            var configuration = new Configuration();
            configuration.User = userElement.Value;
            // With IgnorePassword the stored value is discarded and the password becomes null.
            // With IncludePassword, an empty element decrypts to an empty string.
            configuration.Password = DecryptPassword(passwordElement.Value, passwordStrategy);
            configuration.Host = hostElement.Value;
            configuration.Port = ParsePort(portElement.Value);
            configuration.DatabasePath = databasePathElement.Value;
            // ToArray forces the lazy ParseHistory to run here, so a malformed history item throws
            // from Parse itself.
            configuration.History = ParseHistory().ToArray();
            // A file without the active attribute is treated as active.
            if (isActiveAttribute != null)
            {
                configuration.IsActive = ParseBool(isActiveAttribute.Value);
            }
            else
            {
                configuration.IsActive = true;
            }

            Log.Debug("Document parsed.");
            configuration.WriteToLog();
            return configuration;
        }

        /// <summary>
        /// Yields nothing when History is absent. Each HistoryItem must have Host, Port and time,
        /// or a DocumentParseException is thrown.
        /// </summary>
        private IEnumerable<HistoryItem> ParseHistory()
        {
            var historyElement = FindSubElement(HistoryElementName, true);
            if (historyElement == null)
                yield break;

            foreach (var itemElement in historyElement.Elements(HistoryItemElementName))
            {
                var hostElement = FindSubElement(itemElement, HostElementName);
                var portElement = FindSubElement(itemElement, PortElementName);
                var timeAttribute = FindAttribute(itemElement, HistoryItemTimeAttributeName);

                var host = hostElement.Value;
                var port = ParsePort(portElement.Value);
                var time = ParseDateTime(timeAttribute.Value);

                yield return new HistoryItem(host, port, time);
            }
        }

        private Version ParseFormatVersion()
        {
            var rootElement = FindRootElement();
            var versionAttribute = rootElement.Attribute(FormatVersionAttributeName);
            if (versionAttribute == null)
                throw new DocumentParseException("version attribute not found in root element");

            try
            {
                return Version.Parse(versionAttribute.Value);
            }
            catch (FormatException innerException)
            {
                throw new DocumentParseException("The value of the version attribute is not valid", innerException);
            }
        }

        /// <summary>
        /// Null or empty passwords come back unchanged, because Encrypt returns them as they are.
        /// </summary>
        private static string EncryptPassword(string password, PasswordStrategy passwordStrategy)
        {
            switch (passwordStrategy)
            {
                case PasswordStrategy.IncludePassword:
                    return PasswordEncryption.Encrypt(password);
                case PasswordStrategy.IgnorePassword:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException(nameof(passwordStrategy));
            }
        }

        /// <summary>
        /// Accepts any value that fits Int32, such as "70000". A value like "3000000000" overflows
        /// and, like non-numeric text or null, becomes a DocumentParseException.
        /// </summary>
        private int ParsePort(string value)
        {
            try
            {
                return XmlConvert.ToInt32(value);
            }
            catch (ArgumentNullException e)
            {
                throw new DocumentParseException("Parsing port failed.", e);
            }
            catch (FormatException e)
            {
                throw new DocumentParseException("Parsing port failed.", e);
            }
            catch (OverflowException e)
            {
                throw new DocumentParseException("Parsing port failed.", e);
            }
        }

        /// <summary>
        /// bool.Parse ignores case. A null value raises ArgumentNullException, which the
        /// ArgumentException check also wraps, while other exceptions pass through unchanged.
        /// </summary>
        private bool ParseBool(string value)
        {
            try
            {
                return bool.Parse(value);
            }
            catch (Exception e)
            {
                if (e is FormatException || e is ArgumentException)
                {
                    throw new DocumentParseException($"'{value}' is not a valid bool value", e);
                }
                throw;
            }
        }

        /// <summary>
        /// RoundtripKind keeps the UTC, local or unspecified kind as written, so times saved by
        /// FromConfiguration come back with their original kind.
        /// </summary>
        private static DateTime ParseDateTime(string value)
        {
            try
            {
                return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
            }
            catch (FormatException e)
            {
                throw new DocumentParseException($"'{value}' is not a valid DateTime value", e);
            }
        }

        private string DecryptPassword(string password, PasswordStrategy passwordStrategy)
        {
            switch (passwordStrategy)
            {
                case PasswordStrategy.IncludePassword:
                    return PasswordEncryption.Decrypt(password);
                case PasswordStrategy.IgnorePassword:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException(nameof(passwordStrategy));
            }
        }

        private XElement FindRootElement()
        {
            return FindElement($"/{RootElementName}");
        }

        /// <summary>
        /// Looks the element up by absolute path, so only direct children of ConnectionConfig
        /// match. The element's value is logged at debug level.
        /// </summary>
        private XElement FindSubElement(string elementName, bool isOptional = false)
        {
            var path = $"/{RootElementName}/{elementName}";
            var element = FindElement(path, isOptional);
            if (element != null)
            {
                Log.DebugFormat("   {0}: {1}", elementName, element.Value);
            }

            return element;
        }

        /// <summary>
        /// The child is always required here, and a missing one throws.
        /// </summary>
        private static XElement FindSubElement(XElement parent, string elementName)
        {
            var element = parent.Element(elementName);
            if (element == null)
            {
                throw new DocumentParseException($"XML Element {elementName} not found in {parent.Name}");
            }
            return element;
        }

        private static XAttribute FindAttribute(XElement element, string attributeName, bool isOptional = false)
        {
            var attribute = element.Attribute(attributeName);
            if (attribute == null && !isOptional)
            {
                throw new DocumentParseException($"Attribute '{attributeName}' not found in {element.Name}");
            }

            return attribute;
        }

        /// <summary>
        /// Returns null both when the attribute is missing and when the document has no root.
        /// </summary>
        private XAttribute FindRootAttribute(string attributeName)
        {
            return _xDocument.Root?.Attribute(attributeName);
        }

        /// <summary>
        /// XPathSelectElement returns the first match, so a duplicated element is read from its
        /// first occurrence. A missing element throws unless isOptional is set.
        /// </summary>
        private XElement FindElement(string path, bool isOptional = false)
        {
            var element = _xDocument.XPathSelectElement(path);
            if (element == null && !isOptional)
            {
                throw new DocumentParseException("XML Element not found: " + path);
            }

            return element;
        }
    }
}
