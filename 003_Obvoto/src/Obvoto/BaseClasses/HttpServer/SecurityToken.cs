using System;

namespace Obvoto.BaseClasses.HttpServer
{
    public class SecurityToken
    {
        /// <summary>
        /// Tokens are 32 bytes; a null array marks an invalid token.
        /// </summary>
        private byte[] tokenBytes = new byte[32];

        // this is the definition of the emtpy constructor
        public SecurityToken()
        {

        }

        /// <summary>
        /// Validates the tokenString to ensure that it conforms to what this class expects,
        /// and then deserializes the string into the raw bytes. 
        /// </summary>
        /// <param name="tokenString"></param>
        public SecurityToken(String tokenString)
        {
            byte[] tokenBytes = null;
            // Only exactly 64 characters are accepted, two hex digits per byte; anything else
            // leaves the token invalid with null bytes.
            if (tokenString != null && tokenString.Length == 64)
            {
                tokenBytes = new byte[32];

                try
                {
                    // deserialize the string into token bytes if it doesn't break
                    for (int i = 0; i < tokenString.Length - 1; i += 2)
                    {
                        // Each pair of characters becomes one byte, so "0aff" fills bytes 0 and 1
                        // with 0x0a and 0xff.
                        tokenBytes[i / 2] = byte.Parse(tokenString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                    }

                }
                catch // if this fails, we are assuming that its an invalid token, so then set tokenBytes to null
                {
                    // Any non-hex pair invalidates the whole token instead of keeping a partial
                    // one.
                    tokenBytes = null;
                }
            }

            this.tokenBytes = tokenBytes;
        }

        public SecurityToken(byte[] tokenBytes)
        {
            // A wrong-length or null array keeps the default 32 zero bytes from the field
            // initializer rather than null.
            if (tokenBytes != null && tokenBytes.Length == 32)
                this.tokenBytes = tokenBytes;

            // ASSUMPTION, we are assuming that if this conditional fails, that the SecurityToken will be created as an invalid
            // token. It can only be invalidated by a connect message to receive a new token for this account, as the BE is calculating
            // whether a token and account are valid. Like the default constructor, it will create a new token, but it is invalid.
            // otherwise user could brick their own account so to speak.
        }

        public Byte[] Token
        {
            get { return tokenBytes; }
        }

        public override String ToString()
        {
            if (tokenBytes == null)
                return null;
            // Hex output is lowercase without separators, giving the 64-character form the string
            // constructor parses back.
            return BitConverter.ToString(this.Token).Replace("-", "").ToLower();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // Two invalid tokens compare equal, while an invalid and a valid one never do.
            SecurityToken s = obj as SecurityToken;
            if (s == null)
                return false;
            else if (tokenBytes == null && s.tokenBytes == null)
                return true;
            else if (tokenBytes == null || s.tokenBytes == null)
                return false;

            // Both arrays are known non-null here, and every constructed token holds exactly 32
            // bytes.
            for (int i = 0; i < 32; i++)
            {
                if (tokenBytes[i] != s.tokenBytes[i])
                    return false;
            }
            return true;
        }

        public bool Equals(SecurityToken s)
        {
            if (s == null)
                return false;
            else if (this.tokenBytes == null && s.tokenBytes == null)
                return true;
            else if (this.tokenBytes == null || s.tokenBytes == null)
                return false;

            for (int i = 0; i < 32; i++)
            {
                if (this.tokenBytes[i] != s.tokenBytes[i])
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            if (this.tokenBytes == null)
                return 0;
            // Mixes the first 16 bytes only; equal tokens always give equal hashes, and invalid
            // tokens all hash to 0.
            return BitConverter.ToInt32(this.tokenBytes, 0)
                ^ BitConverter.ToInt32(this.tokenBytes, 4) * BitConverter.ToInt32(this.tokenBytes, 8)
                ^ BitConverter.ToInt32(this.tokenBytes, 12);
        }
    }
}
