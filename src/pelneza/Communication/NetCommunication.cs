using Avalonia;
using Diary;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using pelneza.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace pelneza.Communication
{
    /// <summary>
    /// 网络通信: the program's one client of its server (HTTP with JSON). The server's address is
    /// "server" in settings.json beside the program. A failed request gives null (redeeming a code
    /// throws its reason), never a made-up value.
    /// </summary>
    public class NetCommunication
    {
        public static NetCommunication netCommunication = new NetCommunication();

        public static NetCommunication GetNetCommunication()
        {
            return netCommunication;
        }

        // Reads every public property: the view-model types are ReactiveObjects, whose [DataContract]
        // would otherwise leave all but marked members unread.
        private static readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new AllPropertiesResolver() });

        private class AllPropertiesResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, MemberSerialization.OptOut);
            }
        }

        private readonly HttpClient http = new HttpClient();
        private readonly Uri baseUri;
        // Sign-in token, sent with every request once the QR ticket was scanned.
        private string token;
        // Latest request for the storage credential, which uploads wait for.
        private Task<ossClientInfo> ossTask;

        private NetCommunication()
        {
            try
            {
                baseUri = new Uri((string)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")))["server"]);
            }
            catch (Exception ex)
            {
                // Without an address every request fails.
                DiaryLog.WriteRecord("settings.json: " + ex.Message, RecordType.Error);
            }
        }

        /// <summary>
        /// Sends one request; the parsed JSON answer, or null when it fails or is refused.
        /// </summary>
        private async Task<JToken> SendAsync(HttpMethod method, string path, object body = null)
        {
            try
            {
                return await RequestAsync(method, path, body);
            }
            catch (Exception ex)
            {
                DiaryLog.WriteRecord(path + ": " + ex.Message, RecordType.Error);
                return null;
            }
        }

        /// <summary>
        /// Sends one request; the parsed JSON answer. Throws, with the HTTP layer's reason, when it
        /// fails or is refused.
        /// </summary>
        private async Task<JToken> RequestAsync(HttpMethod method, string path, object body)
        {
            var request = new HttpRequestMessage(method, new Uri(baseUri, path));
            if (token != null)
            {
                request.Headers.Add("token", token);
            }
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            using (var response = await http.SendAsync(request))
            {
                response.EnsureSuccessStatusCode();
                return JToken.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        private static string Q(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        #region 登录
        public async Task<QRCodeData> GetLogInQR()
        {
            return (await SendAsync(HttpMethod.Get, "api/login/qr"))?.ToObject<QRCodeData>(json);
        }

        /// <summary>
        /// True once the ticket was scanned (the user is then signed in), false before.
        /// </summary>
        public async Task<bool?> GETLogInCheck(string ticket)
        {
            var res = await SendAsync(HttpMethod.Get, "api/login/check?ticket=" + Q(ticket));
            if (res == null)
            {
                return null;
            }
            if ((bool)res["scanned"])
            {
                token = (string)res["token"];
            }
            return (bool)res["scanned"];
        }

        public async Task<UserInfo> GETUserInfo()
        {
            return (await SendAsync(HttpMethod.Get, "api/user"))?.ToObject<UserInfo>(json);
        }
        #endregion

        #region 支付
        public async Task<ObservableCollection<PayComboInfo>> GetPayComboInfo()
        {
            return (await SendAsync(HttpMethod.Get, "api/plans"))?.ToObject<ObservableCollection<PayComboInfo>>(json);
        }

        /// <summary>
        /// Creates an order for the plan; its order number.
        /// </summary>
        public async Task<string> PostCreatOrder(string productId)
        {
            return (string)(await SendAsync(HttpMethod.Post, "api/orders", new { productId }))?["outTradeNo"];
        }

        /// <summary>
        /// Address of the order's Alipay QR picture, size pixels wide (0: the server's size).
        /// </summary>
        public async Task<string> GetWebAliPayInfoFunc(string outTradeNo, int size)
        {
            return (string)(await SendAsync(HttpMethod.Get, "api/pay/alipay?order=" + Q(outTradeNo) + "&size=" + size))?["url"];
        }

        public async Task<string> GetWebWechatPayInfoFunc(string outTradeNo, int size)
        {
            return (string)(await SendAsync(HttpMethod.Get, "api/pay/wechat?order=" + Q(outTradeNo) + "&size=" + size))?["url"];
        }

        /// <summary>
        /// "1" when the order is paid, "0" when not.
        /// </summary>
        public async Task<string> GetPayReultFunc(string outTradeNo)
        {
            return (await SendAsync(HttpMethod.Get, "api/pay/result?order=" + Q(outTradeNo)))?["paid"]?.ToString();
        }
        #endregion

        #region 兑换码
        /// <summary>
        /// The server's tip about the code.
        /// </summary>
        public async Task<string> CheckRedemptionCode(string code)
        {
            return (string)(await SendAsync(HttpMethod.Get, "api/redeem/check?code=" + Q(code)))?["tip"];
        }

        /// <summary>
        /// Empty when the code was exchanged, otherwise the server's reason. A failed request throws
        /// (its caller takes empty as success and reports the exception).
        /// </summary>
        public async Task<string> ReceiveRedemptionCode(string code)
        {
            return (string)(await RequestAsync(HttpMethod.Post, "api/redeem", new { code }))["error"];
        }
        #endregion

        public async Task<List<HistoryOrderInfo>> GetOrderList()
        {
            return (await SendAsync(HttpMethod.Get, "api/history"))?.ToObject<List<HistoryOrderInfo>>(json);
        }

        #region 模板和智能标记
        /// <summary>
        /// Template groups by name, in the server's order.
        /// </summary>
        public async Task<Dictionary<string, List<ModelMark>>> TGetEditParams()
        {
            var res = await SendAsync(HttpMethod.Get, "api/templates") as JObject;
            return res?.Properties().ToDictionary(p => p.Name, p => p.Value.Select(ToModelMark).ToList());
        }

        private static ModelMark ToModelMark(JToken j)
        {
            var part = j["Part"];
            MarkPart markPart = (string)part?["Kind"] switch
            {
                "parent" => part.ToObject<ParentMarkPart>(json),
                "selfimage" => part.ToObject<SelfImageMarkPart>(json),
                "image" => part.ToObject<ImageMarkPart>(json),
                "text" => part.ToObject<TextMarkPart>(json),
                _ => null
            };
            return new ModelMark((string)j["ID"], (string)j["Name"], j["MarkType"].ToObject<MarkType>(json), new Size((double)j["W"], (double)j["H"]),
                new Point((double)j["X"], (double)j["Y"]), (bool)j["Editable"], markPart, j["Children"]?.Select(ToModelMark).ToList());
        }

        /// <summary>
        /// Smart-mark titles (the first lists every mark) and the marks.
        /// </summary>
        public async Task<Tuple<List<SmartTitleInfo>, List<SmartMark>>> TGetSmartParams()
        {
            var res = await SendAsync(HttpMethod.Get, "api/smartmarks");
            if (res == null)
            {
                return null;
            }
            var titles = res["groups"].Select(g => new SmartTitleInfo((string)g["name"], (string)g["icon"], (int)g["id"])).ToList();
            return Tuple.Create(titles, res["marks"].Select(ToSmartMark).ToList());
        }

        private static SmartMark ToSmartMark(JToken j)
        {
            var mark = j.ToObject<SmartMark>(json);
            mark.MarkSize = new Size((double)j["Width"], (double)j["Height"]);
            var data = j["Data"];
            mark.Data = mark.MarkType?.ToLower() switch
            {
                "2d" or "easystyle定制" => data?.ToObject<MarkDataSource>(json),
                "pos" => data?.ToObject<MutilSmartMarkResInfoData>(json),
                "pos3d" => data?.ToObject<CheekMarkData>(json),
                _ => null
            };
            return mark;
        }
        #endregion

        #region 上传和图片处理
        /// <summary>
        /// Asks for the storage credential; uploads wait for the latest request.
        /// </summary>
        public Task<ossClientInfo> GetTokenFunc()
        {
            ossTask = FetchOssInfoAsync();
            return ossTask;
        }

        private async Task<ossClientInfo> FetchOssInfoAsync()
        {
            return (await SendAsync(HttpMethod.Get, "api/oss/token"))?.ToObject<ossClientInfo>(json);
        }

        /// <summary>
        /// Asks for an upload key. Item1 is the address the uploaded file is read from (the key the
        /// other calls take), Item2 the name to store it under, Item3 the storage credential.
        /// type is what the picture is for (see StartFunType), source the order number the picture
        /// comes from, name a file name to keep.
        /// </summary>
        public async Task<Tuple<string, string, ossClientInfo>> TPostImageUpLoad(int type, string source = "", string name = "", ParmaInfos smartMarks = null, ParmaInfos modelMarks = null)
        {
            var oss = await (ossTask ?? GetTokenFunc());
            var res = await SendAsync(HttpMethod.Post, "api/upload", new { type, source, name, smartMarks, modelMarks });
            if (oss == null || res == null)
            {
                return null;
            }
            return Tuple.Create((string)res["url"], (string)res["name"], oss);
        }

        /// <summary>
        /// Removes the marks from the picture at source (an uploaded file's address or the order
        /// number of an earlier result): the rectangles and the red pixels of the logo mask.
        /// Item1 is the new order number, Item2 the result's address.
        /// </summary>
        public async Task<Tuple<string, string>> TPostRatermarkRemove(string source, string logo, List<RecMark> marks)
        {
            // Marks are kept in displayed units; the scroll factors turn them into the picture's pixels.
            var rects = (marks ?? new List<RecMark>()).Select(m => new
            {
                x = (int)(m.LeftTop.X * m.ScrolX),
                y = (int)(m.LeftTop.Y * m.ScrolY),
                w = (int)Math.Ceiling(m.Size.Width * m.ScrolX),
                h = (int)Math.Ceiling(m.Size.Height * m.ScrolY)
            });
            var res = await SendAsync(HttpMethod.Post, "api/remove", new { source, logo, marks = rects });
            return res == null ? null : Tuple.Create((string)res["orderNo"], (string)res["url"]);
        }

        /// <summary>
        /// Regions recognised on the picture at key (an uploaded file's address or the order number of
        /// an earlier result). Item1 is the key asked about.
        /// </summary>
        public async Task<Tuple<string, List<SmartMarkResInfo>>> TGetSmartMarkResInfo(string key)
        {
            var res = await SendAsync(HttpMethod.Post, "api/recognize", new { key });
            if (res == null)
            {
                return null;
            }
            var regions = res["regions"].Select(j =>
            {
                var info = j.ToObject<SmartMarkResInfo>(json);
                info.Data = info.MarkType == "2d" ? j["Data"].ToObject<HeadSmartMarkResInfoData>(json) : new InfoSmartMarkResInfoData();
                return info;
            }).ToList();
            return Tuple.Create((string)res["url"], regions);
        }
        #endregion
    }
}
