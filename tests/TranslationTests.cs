using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ElraTec.Util;
using ElraTec.ViewModels;
using NPOI.XWPF.UserModel;
using Xunit;

namespace ElraTec.Tests
{
    /// <summary>
    /// The translation page's Baidu calls (FanyiViewModel.Submit and GetPicTextAsync), its
    /// language list and the documents it reads.
    /// </summary>
    public class TranslationTests
    {
        [Fact]
        public async Task TranslatesEachLine()
        {
            await StandIn.Server;
            var token = await BaiDuAPI.GetAccessTokenAsync();
            var (ok, text) = await BaiDuAPI.TexttransAsync(token, "auto", "en", "你好\n世界");
            Assert.True(ok);
            Assert.Equal("[en] 你好\n[en] 世界", text);
        }

        [Fact]
        public async Task RefusedKeysAndTokensGiveNoTranslation()
        {
            await StandIn.Server;
            var key = MyData.BaiDuAPIKey_AI;
            MyData.BaiDuAPIKey_AI = "not-a-key";
            try
            {
                Assert.Equal(string.Empty, await BaiDuAPI.GetAccessTokenAsync());
            }
            finally
            {
                MyData.BaiDuAPIKey_AI = key;
            }

            var (ok, text) = await BaiDuAPI.TexttransAsync("not-a-token", "auto", "en", "你好");
            Assert.False(ok);
            Assert.Equal("Access token invalid or no longer valid", text);
        }

        [Fact]
        public async Task RecognisesTheTextOfAnImage()
        {
            await StandIn.Server;
            var token = await BaiDuAPI.GetAccessTokenAsync();
            var (ok, text) = await BaiDuAPI.OcrAsync(token, Path.Combine(AppContext.BaseDirectory, "data", "ocr.png"));
            Assert.True(ok, text);
            Assert.Contains("Hello", text);
            Assert.Contains("123", text);

            (ok, text) = await BaiDuAPI.OcrAsync(token, Path.Combine(AppContext.BaseDirectory, "data", "langs.json"));
            Assert.False(ok);
            Assert.Equal("image format error", text);
        }

        [Fact]
        public void LanguageListServesTheSearchAndTheDefaultPair()
        {
            var langs = JsonSerializer.Deserialize<List<Lang>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "langs.json")));
            // SelectLanInit picks zh and en; codes and names identify a language; the search
            // upper-cases what is typed and looks for it in Pinyin.
            Assert.Contains(langs, l => l.Code == "zh");
            Assert.Contains(langs, l => l.Code == "en");
            Assert.Equal(langs.Count, langs.Select(l => l.Code).Distinct().Count());
            Assert.Equal(langs.Count, langs.Select(l => l.Name).Distinct().Count());
            Assert.All(langs, l => Assert.Equal(l.Pinyin.ToUpperInvariant(), l.Pinyin));
            Assert.All(langs, l => Assert.Equal(l.Pinyin.Substring(0, 1), l.Group));
            Assert.Contains(langs, l => l.Pinyin.Contains("zw".ToUpper()) && l.Code == "zh");
        }

        [Fact]
        public async Task ReadsTextAndWordDocumentsDroppingBlankParagraphs()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var txt = Path.Combine(dir, "a.txt");
            File.WriteAllText(txt, "第一行\n\n第二行");
            Assert.Equal("第一行\n\n第二行", await Common.ReadTextFileAsync(txt));

            var docx = Path.Combine(dir, "a.docx");
            var doc = new XWPFDocument();
            doc.CreateParagraph().CreateRun().SetText("第一段");
            doc.CreateParagraph().CreateRun().SetText("  ");
            doc.CreateParagraph().CreateRun().SetText("第二段");
            using (var stream = File.Create(docx))
            {
                doc.Write(stream);
            }

            Assert.Equal("第一段" + Environment.NewLine + "第二段" + Environment.NewLine, await Common.ReadTextFileAsync(docx));
        }
    }
}
