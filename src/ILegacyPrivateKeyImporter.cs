/*
 * Takes a key in an older protected string form and returns a string.
 */
namespace ZalmeBex.Services;

public interface ILegacyPrivateKeyImporter
{
    string ImportLegacy(string protectedPrivateKey);
}
