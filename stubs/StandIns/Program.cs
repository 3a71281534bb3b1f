// Starts every stand-in server on 127.0.0.1: StandIns.exe --port N [--smtp-port M] (the SMTP stand-in, printing each message)
using System;

namespace StandIns
{
    public static class Program
    {
        /// <summary>Every stand-in, as `--port N` serves them; tests take the ones they need.</summary>
        public static StandIn[] All()
        {
            return new StandIn[]
            {
                new UpdateServerStandIn(),
                new MCenterStandIn(),
                new HotProfileStandIn(),
                new SugarCrmStandIn(),
                new SugarCrmStandIn("/scanserver/"),
                new GeocodingStandIn(),
                new RestServiceStandIn(),
                new OpenTextDeliveryStandIn(),
                new BlaynMailStandIn(),
                new IxmelixStandIn(),
            };
        }

        public static int Main(string[] args)
        {
            int port = 8090, smtpPort = 0;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--smtp-port") smtpPort = int.Parse(args[i + 1]);
            }
            using (var host = new StandInHost(port, All()))
            using (var smtp = smtpPort > 0 ? new SmtpStandIn(smtpPort) : null)
            {
                Console.WriteLine("stand-ins on " + host.BaseUrl + (smtp == null ? "" : ", SMTP on 127.0.0.1:" + smtp.Port) + " (Enter stops)");
                if (smtp != null) smtp.Received = message => Console.WriteLine("mail to " + string.Join(", ", message.To) + ": " + message.Subject);
                // With its input closed (started in the background or piped) it runs until stopped.
                if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }
}
