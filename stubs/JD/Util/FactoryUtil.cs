// Stand-in for the maker's JD library (not available here): the encryption factory that
// ConfigService uses for ACESSO.ini. Real TripleDES with the stand-in's own key, Base64 out.
using System.Security.Cryptography;
using System.Text;

namespace JD.Util
{
    public static class FactoryUtil
    {
        public static Criptografia3DES CreateCriptografia(string algoritmo)
        {
            return algoritmo == "3DES"
                ? new Criptografia3DES()
                : throw new NotSupportedException($"Algoritmo '{algoritmo}' não suportado.");
        }
    }

    public class Criptografia3DES
    {
        private static readonly byte[] Chave = Encoding.ASCII.GetBytes("stand-in.3des.chave.24b!");
        private static readonly byte[] Vetor = Encoding.ASCII.GetBytes("iv.stub!");

        public string Criptografar(string texto)
        {
            using var tripleDes = TripleDES.Create();
            tripleDes.Key = Chave;
            return Convert.ToBase64String(tripleDes.EncryptCbc(Encoding.UTF8.GetBytes(texto), Vetor));
        }
    }
}
