// Stand-in for the platform's database: the store that the business components, users, rights and
// preferences read and write, loaded from the sample data file or from the file named by WELRIRIX_DATA.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Welririx.Common
{
	/// <summary>The store: the data file's records, and what the platform writes while it runs.</summary>
	public class DataStore
	{
		private static DataStore m_oCurrent;
		private readonly XmlDocument m_oDocument = new XmlDocument();

		/// <summary>The store in use, loaded on first use.</summary>
		public static DataStore Current
		{
			get
			{
				if (m_oCurrent == null)
				{
					string sPath = Environment.GetEnvironmentVariable("WELRIRIX_DATA");
					Load(string.IsNullOrEmpty(sPath)
						? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleData.xml") : sPath);
				}
				return m_oCurrent;
			}
		}

		/// <summary>Replaces the store with the records of a data file.</summary>
		public static void Load(string sPath)
		{
			DataStore oStore = new DataStore();
			oStore.m_oDocument.Load(sPath);
			m_oCurrent = oStore;
		}

		/// <summary>Preferences by user and applet: each value's type and text.</summary>
		public Dictionary<string, Dictionary<string, KeyValuePair<Type, string>>> Preferences { get; }
			= new Dictionary<string, Dictionary<string, KeyValuePair<Type, string>>>();

		public bool ExchangeEnabled
		{
			get { return m_oDocument.DocumentElement.GetAttribute("exchangeEnabled") == "true"; }
		}

		/// <summary>The records of one kind.</summary>
		public IEnumerable<XmlElement> Records(string sKind)
		{
			return m_oDocument.DocumentElement.SelectNodes(sKind).Cast<XmlElement>();
		}

		/// <summary>The first record of a kind whose attribute has the value, or null.</summary>
		public XmlElement Find(string sKind, string sAttribute, string sValue)
		{
			return Records(sKind).FirstOrDefault(oNode => oNode.GetAttribute(sAttribute) == sValue);
		}

		public XmlElement FindUser(string sUserName)
		{
			return Find("user", "name", sUserName);
		}

		/// <summary>Whether the user holds the right.</summary>
		public bool HasRight(string sUserName, string sRight)
		{
			XmlElement oUser = FindUser(sUserName);
			return oUser != null && oUser.GetAttribute("rights").Split(' ').Contains(sRight);
		}

		/// <summary>Adds a record of a kind with its attributes.</summary>
		public XmlElement Add(string sKind, params KeyValuePair<string, string>[] oAttributes)
		{
			XmlElement oNode = m_oDocument.CreateElement(sKind);
			foreach (KeyValuePair<string, string> oAttribute in oAttributes)
			{
				oNode.SetAttribute(oAttribute.Key, oAttribute.Value);
			}
			m_oDocument.DocumentElement.AppendChild(oNode);
			return oNode;
		}
	}
}
