// Starts every stand-in server on 127.0.0.1: StandIns.exe --port N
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
            int port = 8090;
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
            using (var host = new StandInHost(port, All()))
            {
                Console.WriteLine("stand-ins on " + host.BaseUrl + " (Enter stops)");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
