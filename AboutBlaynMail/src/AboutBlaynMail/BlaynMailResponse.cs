/*
 * Wraps XML bodies returned by the server in typed accessors that read node text by XPath. The
 * base class parses the text once. Subclasses either parse their own text or take over another
 * response's parsed document, so the session can parse generically and then rewrap the result.
 * Search results expose each contacts/contact element as an entry, read by child element name or
 * by position.
 */
using System.Web;
using System.Xml;
using System.Collections.Generic;

namespace AboutBlaynMail
{
	public class BlaynMailBaseResponse
	{
		protected XmlDocument m_response;

		public XmlDocument Response { 
			get { return m_response; }
		}

		public BlaynMailBaseResponse(string text)
		{
			m_response = new XmlDocument();
			m_response.LoadXml(text);
		}

		/// <summary>
		/// Leaves m_response null so that a subclass can assign a document itself; until then
		/// GetNodeText returns null.
		/// </summary>
		public BlaynMailBaseResponse()
		{
		}

		/// <summary>
		/// Returns null when no document is held or the XPath matches nothing; otherwise returns
		/// InnerText, the concatenated text of the first match.
		/// </summary>
		protected string GetNodeText(string path)
		{
			if(m_response == null) {
				return null;
			}

			XmlNode node = m_response.SelectSingleNode(path);
			if(node == null) {
				return null;
			}

			return node.InnerText;
		}
	}

	public class BlaynMailLoginResponse : BlaynMailBaseResponse
	{
		public string AccessToken { get { return GetNodeText("/authenticate/access_token"); } }
		public BlaynMailLoginResponse(string text) : base(text)
		{
		}

		/// <summary>
		/// Response returns the field itself, so this wrapper and resp refer to the same
		/// XmlDocument object.
		/// </summary>
		public BlaynMailLoginResponse(BlaynMailBaseResponse resp)
		{
			this.m_response = resp.Response;
		}
	}

	public class BlaynMailCreateContactResponse : BlaynMailBaseResponse
	{
		public string Id { get { return GetNodeText("/contact/contactID"); } }
		public BlaynMailCreateContactResponse(string text) : base(text)
		{
		}

		public BlaynMailCreateContactResponse(BlaynMailBaseResponse resp)
		{
			this.m_response = resp.Response;
		}
	}

	public class BlaynMailSearchContactListResponse : BlaynMailBaseResponse
	{
		// constructor
		public BlaynMailSearchContactListResponse(string text) : base(text)
		{
		}

		public BlaynMailSearchContactListResponse(BlaynMailBaseResponse resp)
		{
			this.m_response = resp.Response;
		}

		// list count
		public int Count
		{
			get
			{
				// The path is relative to the document node, so it only matches when the root
				// element is named contacts.
				XmlNodeList nodes = m_response.SelectNodes("contacts/contact");
				if(nodes == null) {
					return 0;
				}
				return nodes.Count;
			}
		}

		// list
		public BlaynMailContactEnrty GetEntry(int index)
		{
			// The XPath is evaluated again on every call. An index past the end yields an entry
			// over a null node, and its Get and ContactId then return null.
			return new BlaynMailContactEnrty(m_response.SelectNodes("contacts/contact")[index]);
		}
	}

	public class BlaynMailContactEnrty
	{
		protected XmlNode m_node;

		public BlaynMailContactEnrty(XmlNode node)
		{
			m_node = node;
		}

		protected string GetNodeText(string path)
		{
			if(m_node == null) {
				return null;
			}

			XmlNode node = m_node.SelectSingleNode(path);
			if(node == null) {
				return null;
			}

			return node.InnerText;
		}

		public string Get(string name)
		{
			return GetNodeText(name);
		}

		public string ContactId { get { return GetNodeText("contactID"); } }

		public int Count
		{
			get { return m_node.ChildNodes.Count; }
		}

		/// <summary>
		/// ChildNodes includes non-element children such as text nodes. An index out of range
		/// yields a default pair whose key and value are both null.
		/// </summary>
		public KeyValuePair<string, string> GetKeyValue(int index)
		{
			XmlNode node = m_node.ChildNodes[index];
			if(node == null) {
				return new KeyValuePair<string, string>();
			}

			return new KeyValuePair<string, string>(node.Name, node.InnerText);
		}
	}


}
