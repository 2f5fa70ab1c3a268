using System.Text;

namespace ALVETRO
{
    /// <summary>
    /// One shared builder for debug texts; each user clears it first and copies the result out.
    /// </summary>
    public static class GlobalStringBuilder
    {
        public static StringBuilder Builder { get; } = new StringBuilder(1024);
    }
}
