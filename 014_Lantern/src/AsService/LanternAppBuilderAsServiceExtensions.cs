namespace Lantern;

public static class LanternAppBuilderAsServiceExtensions
{
    // Lantern.AsService 的浏览器模拟器随自动化部分一起注册到这里
    public static LanternAppBuilder UseAsService(this LanternAppBuilder builder) => builder;
}
