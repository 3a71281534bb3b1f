// Stand-in for the client of the OpenText Delivery ("Transaction server") SOAP service, the outside fax and voice
// delivery service that 017's FaxRequestDialog and VoiceRequestDialog submit jobs to. Only the types and members the
// dialogs use. A job goes out as one SOAP 1.1 POST to the session's Url (from the dialogs' settings, pointed at
// stubs/StandIns/OpenTextDeliveryStandIn.cs): the body is the XmlSerializer form of FaxJobSubmitRequest or
// VoiceJobSubmitRequest below, with the user, password and the sent file (Base64); the reply carries the job id.
// A SOAP fault is thrown as System.Web.Services.Protocols.SoapException, as the dialogs expect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace AboutOpenTextDelivery
{
    public class OpenTextSession
    {
        public const string Namespace = "urn:AboutOpenTextDelivery";

        public string Url { get; }
        public string UserName { get; }
        public string Password { get; }

        /// <summary>Folder where each request and reply is saved (none when empty).</summary>
        public string LogPath { get; set; }

        public OpenTextSession(string url, string user, string password)
        {
            Url = url;
            UserName = user;
            Password = password;
        }

        /// <summary>The digits of a phone number ("03-1234-5678" → "0312345678"); null stays null.</summary>
        public static string GetOnlyNumbers(string text)
        {
            return text == null ? null : new string(text.Where(char.IsDigit).ToArray());
        }

        public FaxJobSubmitSoapRequest CreateFaxJobSubmitSoapRequest() => new FaxJobSubmitSoapRequest(this);

        public VoiceJobSubmitSoapRequest CreateVoiceJobSubmitSoapRequest() => new VoiceJobSubmitSoapRequest(this);

        /// <summary>Posts the request in a SOAP envelope and answers the reply's JobId.</summary>
        internal string Submit(JobSubmitRequest request, string file)
        {
            request.UserName = UserName;
            request.Password = Password;
            request.FileName = Path.GetFileName(file);
            request.FileData = File.ReadAllBytes(file);

            var body = new StringBuilder();
            using (var writer = XmlWriter.Create(body, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
                writer.WriteStartElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
                new XmlSerializer(request.GetType(), Namespace).Serialize(writer, request);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            string reply;
            var http = (HttpWebRequest)WebRequest.Create(Url);
            http.Method = "POST";
            http.ContentType = "text/xml; charset=utf-8";
            http.Headers["SOAPAction"] = Namespace + "/" + request.GetType().Name;
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            using (var stream = http.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            try
            {
                using (var response = http.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    reply = reader.ReadToEnd();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (ex.Response)
                using (var reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                    reply = reader.ReadToEnd();
            }
            Log(request.GetType().Name, body.ToString(), reply);

            var doc = new XmlDocument();
            doc.LoadXml(reply);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            ns.AddNamespace("o", Namespace);
            XmlNode fault = doc.SelectSingleNode("//soap:Fault", ns);
            if (fault != null)
                throw new SoapException(fault.SelectSingleNode("faultstring")?.InnerText,
                    new XmlQualifiedName(fault.SelectSingleNode("faultcode")?.InnerText ?? "Server"), Url, fault.SelectSingleNode("detail"));
            return doc.SelectSingleNode("//o:JobId", ns)?.InnerText;
        }

        private void Log(string name, string request, string reply)
        {
            if (string.IsNullOrEmpty(LogPath))
                return;
            Directory.CreateDirectory(LogPath);
            string stamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            File.WriteAllText(Path.Combine(LogPath, stamp + "_" + name + ".xml"), request);
            File.WriteAllText(Path.Combine(LogPath, stamp + "_" + name + "Response.xml"), reply);
        }
    }

    /// <summary>What every job carries: sign-in, billing and the sent file.</summary>
    public abstract class JobSubmitRequest
    {
        public string UserName;
        public string Password;
        public string BillingCode;
        public string CustomerReference;
        public string FileName;
        public byte[] FileData;
    }

    public enum FaxModeType { Normal, Fine }

    public class InsertListInsert
    {
        [XmlAttribute] public string number;
        [XmlAttribute] public string b64charset;
        [XmlText] public string Value;
    }

    public class FaxType
    {
        public string Phone;
        [XmlArrayItem("Insert")] public InsertListInsert[] InsertList;
    }

    public class FaxJobSubmitRequest : JobSubmitRequest
    {
        public string Subject;
        public FaxModeType FaxMode;
        [XmlArrayItem("Fax")] public FaxType[] Destinations;
    }

    public class FaxJobSubmitSoapRequest
    {
        private readonly OpenTextSession m_session;

        internal FaxJobSubmitSoapRequest(OpenTextSession session) { m_session = session; }

        public string BillingCode { get; set; }
        public string CustomerReference { get; set; }
        public FaxModeType FaxMode { get; set; }
        public string Subject { get; set; }

        /// <summary>One fax job of the file to every destination; answers the job id.</summary>
        public string SubmitFaxJob(List<FaxType> destinations, string file)
        {
            return m_session.Submit(new FaxJobSubmitRequest
            {
                BillingCode = BillingCode, CustomerReference = CustomerReference, Subject = Subject, FaxMode = FaxMode,
                Destinations = destinations.ToArray(),
            }, file);
        }
    }

    public enum VoiceDeliveryMethodType { Answer, Silence, LiveOnly, VoiceMailOnly, ForcePlay }

    public enum ScheduleType { Immediate, At }

    public class VoiceType
    {
        public string Phone;
    }

    public class ScheduleDeliveryType
    {
        public ScheduleType Schedule;
        [XmlIgnore] public bool ScheduleSpecified;
        public DateTime StartTime;
        [XmlIgnore] public bool StartTimeSpecified;
    }

    public class WeekDayIntervalType
    {
        public DayOfWeek weekDay;
        [XmlIgnore] public bool weekDaySpecified;
        public string IntervalBegin;
        public string IntervalEnd;
    }

    public class BlackoutScheduleType
    {
        [XmlElement("WeekDayInterval")] public WeekDayIntervalType[] WeekDayInterval;
    }

    public class VoiceJobSubmitRequest : JobSubmitRequest
    {
        public VoiceDeliveryMethodType VoiceDeliveryType;
        public int ForcePlayMilliseconds;
        public ScheduleDeliveryType Schedule;
        [XmlElement("Blackout")] public BlackoutScheduleType[] Blackout;
        [XmlArrayItem("Voice")] public VoiceType[] Destinations;
    }

    public class VoiceJobSubmitSoapRequest
    {
        private readonly OpenTextSession m_session;

        internal VoiceJobSubmitSoapRequest(OpenTextSession session) { m_session = session; }

        public string BillingCode { get; set; }
        public string CustomerReference { get; set; }
        public int ForcePlayMilliseconds { get; set; }
        public VoiceDeliveryMethodType VoiceDeliveryType { get; set; }
        public ScheduleDeliveryType ScheduleDeliveryType { get; set; } = new ScheduleDeliveryType();
        public BlackoutScheduleType[] BlackoutScheduleType { get; set; }

        /// <summary>One voice job of the WAV file to every destination, with the current schedule and blackout; answers
        /// the job id. The third argument (null in every call) is not sent.</summary>
        public string SubmitVoiceJob(List<VoiceType> destinations, string file, object options)
        {
            var schedule = ScheduleDeliveryType;
            return m_session.Submit(new VoiceJobSubmitRequest
            {
                BillingCode = BillingCode, CustomerReference = CustomerReference, VoiceDeliveryType = VoiceDeliveryType,
                ForcePlayMilliseconds = ForcePlayMilliseconds,
                Schedule = schedule != null && schedule.ScheduleSpecified ? schedule : null,
                Blackout = BlackoutScheduleType, Destinations = destinations.ToArray(),
            }, file);
        }
    }
}
