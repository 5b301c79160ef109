/*
 * Runs one streaming AI request at a time (translation, creation or chat) against the cloud client
 * and writes the result into the shared AIState. Translate, Create and Chat follow the same path.
 * Each one rejects the call if a request is already running or the conversation is over the token
 * limit, adds a Running message pair, then streams updates into that message, calling
 * AcceptChanges after each one. Stop cancels the running stream, and that method then marks its
 * message Cannceled. Each method's finally block clears IsChatRuning and _cts, which lets the next
 * request start.
 */
using Norvilio.Cloud.AI;
using Norvilio.Cloud.Client;

namespace Norvilio.OmniMarket.AI.Services;

internal class ChatCompletionService : IDisposable
{
    #region 属性

    private readonly AIState _state;
    private readonly CloudClient _client;

    #endregion 属性

    #region 变量

    /// <summary>
    /// Also serves as the busy flag: it is non-null only from just before a stream starts until
    /// that method's finally block clears it.
    /// </summary>
    public CancellationTokenSource? _cts;

    #endregion 变量

    #region 操作

    public ChatCompletionService(AIState state, CloudClient client)
    {
        _state = state;
        _client = client;
    }

    //中断任务
    public void Stop()
    {
        // Does nothing when idle. When a stream is running, this only requests cancellation; the
        // running method's finally block still does the state reset and disposal afterwards.
        _cts?.Cancel();
    }

    //重置会话
    public void ResetConversation()
    {
        // Stop does not wait, so the cancelled method may still touch its message and state
        // briefly after the Clear below.
        Stop();
        _state.Messages.Clear();
        // This counter goes up once per streamed text chunk, so it restarts at zero with the new
        // conversation.
        _state.ChatResponseTimestamp = 0;

        _state.AcceptChanges();
    }

    //使用服务插件进行翻译
    public async Task Translate(string text)
    {
        // Throws before anything is added to Messages, so a rejected call leaves the state
        // unchanged.
        if (_cts != null) throw new Exception("请等待上一次请求完成");

        // The token count is taken from the existing messages, before the new request is added.
        if (_state.GetCurrentTokens() > AITokenLimit.ConversationTokenLimit) throw new Exception("当前会话上下文长度过长，请开启一个新的会话");

        var message = new AIChatMessagePair()
        {
            Request = text.Trim(),
            Translate = _state.TranslateTarget,
            Type = AIChatMessageType.Translate
        };
        _state.Messages.Add(message);
        _state.IsChatRuning = true;
        message.Status = AIChatMessageStatus.Running;

        _state.AcceptChanges();

        _cts = new CancellationTokenSource();
        try
        {
            // The untrimmed text is sent to the service, while the stored Request is the trimmed
            // copy.
            await foreach (var update in _client.TranslateStreaming(text, _state.TranslateTarget, _cts.Token))
            {
                // Content is checked first, so Usage is recorded only on updates whose Content is
                // null. Only text chunks advance the timestamp.
                if (update.Content != null)
                {
                    message.Response += update.Content;

                    _state.ChatResponseTimestamp++;
                }
                else if (update.Usage != null)
                {
                    message.Usage = update.Usage;
                }

                _state.AcceptChanges();
            }

            // Reached only when the stream ends without an exception.
            message.Status = AIChatMessageStatus.Completed;
        }
        catch (OperationCanceledException)
        {
            message.Status = AIChatMessageStatus.Cannceled;
        }
        catch (Exception ex)
        {
            //截取异常信息
            var index = ex.Message.IndexOf("Exception: ");
            if (index > 0)
            {
                message.Error = ex.Message[(index + 11)..];
            }
            else
            {
                message.Error = ex.Message;
            }

            // A failure ends as Completed with Error set; there is no separate failed status.
            message.Status = AIChatMessageStatus.Completed;
        }
        finally
        {
            _state.IsChatRuning = false;
            _state.AcceptChanges();

            // Clearing the field after disposing it reopens the busy guard for the next call.
            _cts.Dispose();
            _cts = null;
        }
    }

    //使用服务插件进行创作
    public async Task Create(string text)
    {
        if (_cts != null)
            throw new Exception("请等待上一次请求完成");

        if (_state.GetCurrentTokens() > AITokenLimit.ConversationTokenLimit)
            throw new Exception("当前会话上下文长度过长，请开启一个新的会话");

        var message = new AIChatMessagePair()
        {
            Request = text.Trim(),
            MaxWords = _state.CreationMaxWords,
            Type = AIChatMessageType.Creation
        };

        _state.Messages.Add(message);
        _state.IsChatRuning = true;
        message.Status = AIChatMessageStatus.Running;
        _state.AcceptChanges();

        _cts = new CancellationTokenSource();
        try
        {
            // The same CreationMaxWords value is stored on the message and sent to the service.
            await foreach (var update in _client.CreationStreaming(text, _state.CreationMaxWords, _cts.Token))
            {
                if (update.Content != null)
                {
                    message.Response += update.Content;

                    _state.ChatResponseTimestamp++;
                }
                else if (update.Usage != null)
                {
                    message.Usage = update.Usage;
                }

                _state.AcceptChanges();
            }

            message.Status = AIChatMessageStatus.Completed;
        }
        catch (OperationCanceledException)
        {
            message.Status = AIChatMessageStatus.Cannceled;
        }
        catch (Exception ex)
        {
            //截取异常信息
            var index = ex.Message.IndexOf("Exception: ");
            if (index > 0)
            {
                message.Error = ex.Message[(index + 11)..];
            }
            else
            {
                message.Error = ex.Message;
            }

            message.Status = AIChatMessageStatus.Completed;
        }
        finally
        {
            _state.IsChatRuning = false;
            _state.AcceptChanges();

            _cts.Dispose();
            _cts = null;
        }
    }

    //使用服务插件进行会话
    public async Task Chat(string message)
    {
        if (_cts != null) throw new Exception("请等待上一次请求完成");

        if (_state.GetCurrentTokens() > AITokenLimit.ConversationTokenLimit) throw new Exception("当前会话上下文长度过长，请开启一个新的会话");

        var msg = new AIChatMessagePair()
        {
            Request = message.Trim(),
            Type = AIChatMessageType.Chat
        };

        _state.Messages.Add(msg);
        _state.IsChatRuning = true;
        msg.Status = AIChatMessageStatus.Running;
        _state.AcceptChanges();

        // Built after the new pair is added and before streaming starts, so later changes to
        // Messages do not alter the payload.
        var messages = _state.ToChatMessages();
        _cts = new CancellationTokenSource();
        try
        {
            await foreach (var update in _client.ChatStreaming(messages, _state.ReasoningEnabled, _cts.Token))
            {
                // Checked in order: reasoning, then content, then usage. Both reasoning and
                // content chunks advance the timestamp.
                if (update.ReasoningContent != null)
                {
                    msg.Reasoning += update.ReasoningContent;

                    _state.ChatResponseTimestamp++;
                }
                else if (update.Content != null)
                {
                    msg.Response += update.Content;

                    _state.ChatResponseTimestamp++;
                }
                else if (update.Usage != null)
                {
                    msg.Usage = update.Usage;
                }

                _state.AcceptChanges();
            }

            msg.Status = AIChatMessageStatus.Completed;
        }
        catch (OperationCanceledException)
        {
            msg.Status = AIChatMessageStatus.Cannceled;
        }
        catch (Exception ex)
        {
            //截取异常信息
            var index = ex.Message.IndexOf("Exception: ");
            if (index > 0)
            {
                msg.Error = ex.Message[(index + 11)..];
            }
            else
            {
                msg.Error = ex.Message;
            }

            msg.Status = AIChatMessageStatus.Completed;
        }
        finally
        {
            _state.IsChatRuning = false;
            _state.AcceptChanges();

            _cts.Dispose();
            _cts = null;
        }
    }

    public void Dispose()
    {
        // Only cancels. _cts is disposed by the running method's finally block, not here.
        Stop();
    }

    #endregion 操作
}
