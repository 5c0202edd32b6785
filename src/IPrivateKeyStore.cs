/*
 * Stores private key bytes under a returned id, then loads or deletes them by that id.
 */
namespace ZalmeBex.Services;

public interface IPrivateKeyStore
{
    string Store(byte[] privateKey);

    byte[] Load(string keyId);

    void Delete(string keyId);
}
