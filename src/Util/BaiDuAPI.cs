using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using ElraTec.Model;

namespace ElraTec.Util
{
    /// <summary>
    /// 百度AI开放平台：鉴权、文本翻译、通用文字识别、语音合成、音频文件转写
    /// </summary>
    public class BaiDuAPI
    {
        private const string AipUrl = "https://aip.baidubce.com/";
        private const string TtsUrl = "https://tsn.baidu.com/text2audio";

        /// <summary>
        /// client_credentials 方式获取 access_token，失败返回空字符串
        /// </summary>
        public static async Task<string> GetAccessTokenAsync()
        {
            try
            {
                var json = await AipUrl.AppendPathSegments("oauth", "2.0", "token")
                    .SetQueryParam("grant_type", "client_credentials")
                    .SetQueryParam("client_id", MyData.BaiDuAPIKey_AI)
                    .SetQueryParam("client_secret", MyData.BaiDuSecretKey_AI)
                    .AllowAnyHttpStatus()
                    .PostAsync().ReceiveString();
                var token = (string)JsonNode.Parse(json)?["access_token"];
                if (string.IsNullOrEmpty(token))
                {
                    Logs.Error("GetAccessToken: " + json);
                }

                return token ?? string.Empty;
            }
            catch (Exception e)
            {
                Logs.Error(e, "GetAccessToken");
                return string.Empty;
            }
        }

        /// <summary>
        /// 文本翻译，每行一句；成功返回译文，失败返回服务的错误信息
        /// </summary>
        public static async Task<(bool, string)> TexttransAsync(string token, string from, string to, string text)
        {
            var node = await PostAsync("rpc/2.0/mt/texttrans/v1", token, r => r.PostJsonAsync(new { from, to, q = text }));
            var result = node?["result"]?["trans_result"];
            if (result == null)
            {
                return (false, Error(node));
            }

            return (true, string.Join("\n", result.AsArray().Select(o => (string)o["dst"])));
        }

        /// <summary>
        /// 通用文字识别，成功返回识别出的各行文字
        /// </summary>
        public static async Task<(bool, string)> OcrAsync(string token, string imageFile)
        {
            var node = await PostAsync("rest/2.0/ocr/v1/general_basic", token,
                r => r.PostUrlEncodedAsync(new { image = Common.GetFileBase64(imageFile), language_type = "CHN_ENG" }));
            var words = node?["words_result"];
            if (words == null)
            {
                return (false, Error(node));
            }

            return (true, string.Join("\n", words.AsArray().Select(o => (string)o["words"])));
        }

        /// <summary>
        /// 语音合成：按 t 的发音人、语速、音调、音量和格式合成 t.Tex，音频写入 t.Fn
        /// </summary>
        public static async Task<(bool, string)> Text2AudioAsync(string token, T2S t)
        {
            try
            {
                // tex 需 URL 编码两次：此处一次，表单提交时再一次
                var res = await TtsUrl.AllowAnyHttpStatus().PostUrlEncodedAsync(new
                {
                    tex = Uri.EscapeDataString(t.Tex),
                    tok = token,
                    cuid = MyData.MacId,
                    ctp = 1,
                    lan = "zh",
                    spd = t.Spd,
                    pit = t.Pit,
                    vol = t.Vol,
                    per = t.Per,
                    aue = t.Ext == "wav" ? 6 : 3
                });
                // 成功时返回音频，失败时返回 JSON 格式的错误
                var type = res.ResponseMessage.Content.Headers.ContentType?.MediaType ?? string.Empty;
                if (!type.StartsWith("audio"))
                {
                    return (false, Error(JsonNode.Parse(await res.GetStringAsync())));
                }

                await File.WriteAllBytesAsync(t.Fn, await res.GetBytesAsync());
                return (true, t.Fn);
            }
            catch (Exception e)
            {
                Logs.Error(e, "Text2Audio");
                return (false, "合成失败");
            }
        }

        /// <summary>
        /// 创建音频文件转写任务，成功返回 task_id
        /// </summary>
        public static async Task<(bool, string)> CreateTaskAsync(string token, string speechUrl, string format)
        {
            var node = await PostAsync("rpc/2.0/aasr/v1/create", token,
                r => r.PostJsonAsync(new { speech_url = speechUrl, format, pid = 80001, rate = 16000 }));
            var id = (string)node?["task_id"];
            return id == null ? (false, Error(node)) : (true, id);
        }

        /// <summary>
        /// 查询转写任务：转换中、转换成功（附识别文本）或转换失败（附原因）
        /// </summary>
        public static async Task<(State, string)> QueryTaskAsync(string token, string taskId)
        {
            var node = await PostAsync("rpc/2.0/aasr/v1/query", token, r => r.PostJsonAsync(new { task_ids = new[] { taskId } }));
            var info = node?["tasks_info"]?.AsArray().FirstOrDefault();
            if (info == null)
            {
                return (State.转换失败, node?["error_info"] != null ? "任务不存在" : Error(node));
            }

            var result = info["task_result"];
            return (string)info["task_status"] switch
            {
                "Success" => (State.转换成功, string.Concat(result["result"].AsArray().Select(o => (string)o))),
                "Failure" => (State.转换失败, (string)result?["err_msg"] ?? "转写失败"),
                _ => (State.转换中, string.Empty)
            };
        }

        /// <summary>
        /// 带 access_token 请求 aip 接口，返回响应 JSON，网络或解析失败返回 null
        /// </summary>
        private static async Task<JsonNode> PostAsync(string path, string token, Func<IFlurlRequest, Task<IFlurlResponse>> post)
        {
            try
            {
                var request = AipUrl.AppendPathSegments(path.Split('/'))
                    .SetQueryParam("access_token", token)
                    .AllowAnyHttpStatus();
                return JsonNode.Parse(await post(request).ReceiveString());
            }
            catch (Exception e)
            {
                Logs.Error(e, path);
                return null;
            }
        }

        /// <summary>
        /// 服务返回的错误信息
        /// </summary>
        private static string Error(JsonNode node)
        {
            return (string)(node?["error_msg"] ?? node?["err_msg"] ?? node?["error_description"]) ?? "操作失败";
        }
    }
}
