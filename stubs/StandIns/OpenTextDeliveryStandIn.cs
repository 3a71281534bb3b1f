// Stand-in for the OpenText Delivery ("Transaction server") SOAP service, the outside fax and voice delivery service that
// 017's FaxRequestDialog and VoiceRequestDialog submit jobs to through stubs/AboutOpenTextDelivery. POST /opentext/ with a
// SOAP 1.1 envelope whose body is a FaxJobSubmitRequest or VoiceJobSubmitRequest (namespace urn:AboutOpenTextDelivery):
// the user and password must be one it was given, and the reply carries the new job's id (its kind and the count of jobs
// taken); a refused sign-in or an unknown request is answered with a SOAP fault. The settings' Url is
// host.BaseUrl + "opentext/".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StandIns
{
    public class OpenTextDeliveryStandIn : StandIn
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ns = "urn:AboutOpenTextDelivery";

        private readonly Dictionary<string, string> m_passwords = new Dictionary<string, string>();
        private int m_jobCount;

        public OpenTextDeliveryStandIn()
        {
            // Users for a stand-in started by hand: OPENTEXT_USERS="name:password,name2:password2".
            foreach (var user in UsersFromEnvironment("OPENTEXT_USERS", 2))
                AddUser(user[0], user[1]);
        }

        public override string Prefix => "/opentext/";

        public void AddUser(string user, string password) { lock (this) m_passwords[user] = password; }

        public override void Handle(HttpListenerContext context, string path)
        {
            XElement request;
            try { request = XDocument.Parse(ReadBody(context.Request)).Root.Element(Soap + "Body").Elements().First(); }
            catch (Exception) { Fault(context, "soap:Client", "The request is no SOAP envelope."); return; }
            string kind = request.Name == Ns + "FaxJobSubmitRequest" ? "Fax" : request.Name == Ns + "VoiceJobSubmitRequest" ? "Voice" : null;
            if (kind == null)
            {
                Fault(context, "soap:Client", "Unknown request " + request.Name.LocalName + ".");
                return;
            }
            string user = request.Element(Ns + "UserName")?.Value ?? "", password;
            if (!m_passwords.TryGetValue(user, out password) || password != request.Element(Ns + "Password")?.Value)
            {
                Fault(context, "soap:Client", "Authentication failed.", "User " + user + " is not known or the password is wrong.");
                return;
            }
            string jobId = kind.ToLowerInvariant() + "-" + ++m_jobCount;
            var reply = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
                new XElement(Soap + "Body", new XElement(Ns + "JobSubmitResult", new XElement(Ns + "JobId", jobId))));
            Reply(context, reply.ToString(SaveOptions.DisableFormatting), "text/xml");
        }

        private static void Fault(HttpListenerContext context, string code, string text, string detail = null)
        {
            var fault = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
                new XElement(Soap + "Body", new XElement(Soap + "Fault", new XElement("faultcode", code), new XElement("faultstring", text),
                    detail == null ? null : new XElement("detail", detail))));
            Reply(context, fault.ToString(SaveOptions.DisableFormatting), "text/xml", 500);
        }
    }
}
