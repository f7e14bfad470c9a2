using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace telsaTia.ADExtractor.Core.Extensions
{
	public static class ObjectExtensions
	{
		/// <summary>
		/// Gets XML schema embedded resource for validation
		/// </summary>
		/// <typeparam name="T">the resource is searched in the assembly and resource namespace of the given type. Resource name will be 'Typename.Schema'</typeparam>
		/// <param name="resourceKey">Filename of the schema, locateable in the same assembly and root namespace as the given type</param>
		/// <returns></returns>
		public static XmlSchema GetSchemaResource<T>(string resourceKey)
		{
			// The resource name is T's namespace plus "." plus the key. For a type in A.B and the
			// key Config.xsd, that gives A.B.Config.xsd. A missing resource throws
			// NotSupportedException.
			using (var resourceStream = typeof(T).Assembly.GetManifestResourceStream(typeof(T).Namespace + "." + resourceKey))
			{
				if (resourceStream == null)
					throw new NotSupportedException(String.Format("Cannot locate resource '{0}'", resourceKey));

				return XmlSchema.Read(resourceStream, null);
			}
		}

		/// <summary>
		/// Serializes the target to the specified stream
		/// </summary>
		/// <param name="target"></param>
		/// <param name="outputStream"></param>
		/// <returns></returns>
		public static void XmlSerialize(this object target, Stream outputStream)
		{
			// The serializer is built from the runtime type, not the static type, so members of
			// derived types are written.
			XmlSerializer serializer = new XmlSerializer(target.GetType());
			serializer.Serialize(outputStream, target);
		}

		/// <summary>
		/// Loads an object from the given file
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="configData"></param>
		/// <param name="schemas"></param>
		/// <returns></returns>
		public static T Load<T>(this Stream configData, XmlSchemaSet schemas = null) where T : class
		{
			if (configData == null)
				throw new ArgumentNullException("configData");

			// With no schemas, the XML is read without validation.
			var settings = new XmlReaderSettings { ValidationType = ValidationType.None };
			if (schemas != null)
			{
				// Only schema errors abort loading, through an exception from the handler.
				// Warnings are ignored.
				settings.ValidationEventHandler += OnValidationEvent;
				settings.ValidationType = ValidationType.Schema;
				settings.Schemas.Add(schemas);
			}

			// read it
			using (var reader = XmlReader.Create(configData, settings))
			{
				return Load<T>(reader);
			}
		}

		/// <summary>
		/// Loads an object from the specified XmlReader
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="reader"></param>
		/// <returns></returns>
		public static T Load<T>(XmlReader reader) where T : class
		{
			XmlSerializer configDeserializer = new XmlSerializer(typeof(T));
			return (T)configDeserializer.Deserialize(reader);
		}

		private static void OnValidationEvent(object sender, ValidationEventArgs e)
		{
			if (e.Severity != XmlSeverityType.Error)
				return;
			throw new XmlSchemaValidationException(e.Message, e.Exception);
		}
	}
}
