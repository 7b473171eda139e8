/*
 * Kinds of JSON lexical token; Unknown comes first, so a default (zero) value means Unknown.
 */
namespace Talvifen.IdentityGuard.Shared.Serialization
{
    public enum JsonToken
    {
        Unknown,
        LeftBrace,
        RightBrace,
        Colon,
        Comma,
        LeftBracket,
        RightBracket,
        String,
        Number,
        True,
        False,
        Null
    }
}
