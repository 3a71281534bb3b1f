// Stand-in for the Ixmelix ("ユニメディア") upload API, which 002's IxmelixRequestApplication (RequestUrl) and
// IxmelixOutsourcingRequestApplication (IxmelixWebService.Url) call through IxmelixServiceSession.Request: a POST of the
// upload parameters as JSON (client_id, user_id, public_key, response_url, images[{img:{front,back}}] ...). It keeps each
// request and answers {"status","type","msg_id","images":[{"img":{"img_uid","front_img_id","back_img_id"}}],"errors":[...]}
// with a new image uid for each card whose front names an image file, and an error for a card whose front names none.
// The real service then fetches the images from the image host and posts the results to response_url
// (DataReceiver.svc/Response, not in the code): this stand-in does neither.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class IxmelixStandIn : StandIn
    {
        public override string Prefix => "/ixmelix/";

        /// <summary>The uploads received, in order.</summary>
        public List<JObject> Requests { get; } = new List<JObject>();

        /// <summary>The image uid answered for each card, by "user_id|front img_id", in order.</summary>
        public Dictionary<string, string> Uids { get; } = new Dictionary<string, string>();

        public override void Handle(HttpListenerContext context, string path)
        {
            if (context.Request.HttpMethod != "POST")
            {
                Reply(context, "", status: 404);
                return;
            }
            var request = JObject.Parse(ReadBody(context.Request));
            Requests.Add(request);
            var images = new JArray();
            var errors = new JArray();
            foreach (var image in request["images"] as JArray ?? new JArray())
            {
                var front = image["img"]?["front"] as JObject;
                string filename = (string)front?["filename"] ?? "";
                string imgId = (string)front?["img_id"];
                if (filename.Length == 0 || filename.EndsWith("/"))
                {
                    errors.Add(new JObject { ["img_id"] = imgId, ["filename"] = filename, ["error"] = new JArray("画像ファイル名がありません。") });
                    continue;
                }
                string uid = Guid.NewGuid().ToString("N");
                Uids[(string)request["user_id"] + "|" + imgId] = uid;
                images.Add(new JObject { ["img"] = new JObject { ["img_uid"] = uid, ["front_img_id"] = imgId, ["back_img_id"] = image["img"]?["back"] is JObject back ? back["img_id"] : JValue.CreateNull() } });
            }
            Reply(context, JsonConvert.SerializeObject(new JObject
            {
                ["status"] = errors.Count == 0 ? "success" : "error",
                ["type"] = "upload",
                ["msg_id"] = Requests.Count.ToString(),
                ["images"] = images,
                ["errors"] = errors,
            }));
        }
    }
}
