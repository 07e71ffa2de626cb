using Prism.Events;

namespace IEEE519.Utils;

/// <summary>
/// 应用程序退出事件参数
/// </summary>
public class ApplicationExitEventArgs
{
}

/// <summary>
/// 应用程序退出事件，使用发布订阅模式实现
/// </summary>
public class ApplicationExitEvent : PubSubEvent<ApplicationExitEventArgs>
{
}
