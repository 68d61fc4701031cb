/// <summary>
/// Holds writable base64 public-key strings: a modulus, an exponent and the whole key.
/// </summary>
public static class GooglePublicKeys
{
    public static string ModulusBase64 = @"YOUR_GOOGLE_PLAY_KEY_MODULUS_BASE64";
    public static string ExponentBase64 = @"AQAB";
    public static string PublicBase64 = @"YOUR_GOOGLE_PLAY_PUBLIC_KEY_BASE64";
}
