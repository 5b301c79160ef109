namespace Norvilio.OmniMarket.AI;

//消息状态
public enum AIChatMessageStatus
{
    //等待完成
    Running,
    //已被取消
    Cannceled,
    //成功完成
    Completed
}

//消息类型
public enum AIChatMessageType
{
    //会话
    Chat,
    //翻译
    Translate,
    //创作
    Creation,
}

//会话界面模式
public enum AIChatViewMode
{
    //会话
    Default,
    //翻译
    Translation,
    //创作
    Creation,
}
