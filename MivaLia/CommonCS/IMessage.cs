namespace MivaLia.CommonCS
{
    // 플랫폼별 짧은 알림
    public interface IMessage
    {
        void ShortAlert(string message);
    }
}
