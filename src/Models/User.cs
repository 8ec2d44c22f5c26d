/*
 * Keeps a login and a password whose plain form lives only in memory. Pass is XmlIgnore, and its
 * setter stores an encrypted copy in Encrypt, which is the member that gets serialized. After
 * loading, _pass is null, so the Pass getter decrypts Encrypt on each read and sets
 * IsBase64HashPass. GetBase64SHA1Hash is a separate static helper.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.Models
{
    public class User
    {
        private string _pass = null;
        private string _encrypt = null;

        public bool IsRememberPass { get; set; }
        public string Login { get; set; }

        private string _passphrase = "PASSPHRASE_PLACEHOLDER";
        /// <summary>
        /// Returns an empty string for null or empty input. Otherwise it hashes the UTF-8 bytes to
        /// 20 bytes, which Base64 turns into a 28-character string.
        /// </summary>
        public static string GetBase64SHA1Hash(string password)
        {
            if (password == "" || password == null)
            {
                return "";
            }

            var sha1 = new SHA1CryptoServiceProvider();
            var passwordHash = sha1.ComputeHash(Encoding.UTF8.GetBytes(password));

            return Convert.ToBase64String(passwordHash);
        }

        [XmlIgnore]
        public string Pass
        {
            get
            {
                if(this._pass == null && this._encrypt != null)
                {
                    this.IsBase64HashPass = true;
                    return Helpers.EncryptDecrypt.DecryptString(this._encrypt, this._passphrase);
                }
                return this._pass;
            }
            set
            {
                if (value == this._pass)
                    return;                

                this._pass = value;
                this.Encrypt = Helpers.EncryptDecrypt.EncryptString(value, this._passphrase);
            }
        }

        [XmlIgnore]
        public bool IsBase64HashPass { get; set; }

        public string Encrypt
        {
            get
            {
                // Returning null when the password is not remembered keeps the encrypted copy out
                // of serialized output, while _encrypt still holds it for the Pass getter.
                if (this.IsRememberPass)
                    return this._encrypt;
                else                
                    return null;
            }
            set
            {
                this._encrypt = value;
            }
        }

        public User()
        {
            this.IsRememberPass = true;
        }

        public User(string login, string pass)
        {
            this.Login = login;
            this.Pass = pass;
            this.IsRememberPass = true;
            this.IsBase64HashPass = false;
        }
    }
}
