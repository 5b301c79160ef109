// Stands in for the vendor cloud: the live connection ("Connect") and its AI streams. No model: each reply is
// computed from the words of the request, streamed in small pieces, reasoning first when asked, token usage last.
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.SignalR;
using Norvilio.Cloud.AI;

namespace CloudServer;

public class ConnectHub : Hub
{
    public IAsyncEnumerable<AIChatStreamingUpdate> Chat(List<AIChatMessage> messages, bool reasoning, CancellationToken cancellationToken)
    {
        var question = messages.LastOrDefault(x => x.Role == "user")?.Content?.Trim();
        if (string.IsNullOrEmpty(question)) throw new HubException("消息不能为空");
        var words = Keys(question, 3);
        var thinking = reasoning
            ? $"这是第{messages.Count(x => x.Role == "user")}轮提问，共{question.Length}个字符，要点：{string.Join("、", words)}。先复述，再逐条回应。"
            : null;
        var reply = $"你提到了「{question}」。" + string.Concat(words.Select((w, i) => $"第{i + 1}点，「{w}」：共{w.Length}个字符。"));
        return Stream(messages.Sum(x => x.Content.Length), thinking, reply, cancellationToken);
    }

    public IAsyncEnumerable<AIChatStreamingUpdate> Translate(string text, string targetLanguage, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(text)) throw new HubException("翻译内容不能为空");
        // 无翻译模型：按词标注目标语言
        var reply = $"[{targetLanguage.Trim()}] " + string.Join(" ", Words(text));
        return Stream(text.Length + targetLanguage.Length, null, reply, cancellationToken);
    }

    public IAsyncEnumerable<AIChatStreamingUpdate> Creation(string text, int maxWords, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(text)) throw new HubException("创作要求不能为空");
        var words = Keys(text, int.MaxValue);
        var copy = $"【{words[0]}】" + string.Concat(Enumerable.Range(0, 20).Select(i => $"{words[i % words.Count]}，{(i % 2 == 0 ? "值得信赖" : "值得一试")}。"));
        return Stream(text.Length, null, copy[..Math.Min(copy.Length, Math.Max(maxWords, 1))], cancellationToken);
    }

    private static List<string> Words(string text)
    {
        var words = Regex.Matches(text, @"[\p{L}\p{N}]+").Select(x => x.Value).ToList();
        return words.Count == 0 ? [text.Trim()] : words;
    }

    // 最长的几个不同的词，按原文顺序
    private static List<string> Keys(string text, int count)
    {
        var words = Words(text).Distinct().ToList();
        return words.OrderByDescending(x => x.Length).Take(count).OrderBy(words.IndexOf).ToList();
    }

    private static async IAsyncEnumerable<AIChatStreamingUpdate> Stream(int inputTokens, string? reasoning, string content,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        foreach (var (text, isReasoning) in new[] { (reasoning ?? string.Empty, true), (content, false) })
        {
            for (var i = 0; i < text.Length; i += 4)
            {
                await Task.Delay(20, cancellationToken);
                var piece = text.Substring(i, Math.Min(4, text.Length - i));
                yield return isReasoning ? new() { ReasoningContent = piece } : new() { Content = piece };
            }
        }
        yield return new() { Usage = new() { TotalTokenCount = inputTokens + (reasoning?.Length ?? 0) + content.Length } };
    }
}
