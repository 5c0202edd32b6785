/*
 * Path of a ZalmeBex subfolder under per-user local application data; the folder is not created
 * here.
 */
namespace ZalmeBex.Services;

public static class AppStorage
{
    public static string DataDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalmeBex");
}
