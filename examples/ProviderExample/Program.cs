/*
 * Looks files up in the Valkyrie service the way the program's scan does: registers by machine id,
 * then for each file computes its SHA-1, asks for its verdict, uploads it when the service asks
 * for it, and prints the verdict.
 * Usage: ProviderExample.exe http://127.0.0.1:8780/ file...
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Valkyrie.WebApiProvider;
using Valkyrie.WebApiProvider.Contracts;
using Valkyrie.WebApiProvider.Enums;

namespace ProviderExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: ProviderExample <service base address> <file>...");
                return 1;
            }
            IValkyrieWebApiProvider valkyrie = new ValkyrieWebApiProvider();
            valkyrie.SetBaseUri(new Uri(args[0]));
            var registration = valkyrie.RegisterWithMachineId(new RegisterWithMachineIdRequest { MachineId = Environment.MachineName });
            if (registration.ReturnCode != ErrorCodesEnum.Success)
            {
                Console.WriteLine("Registration refused: " + registration.ReturnCode.GetEnumDescription());
                return 2;
            }
            foreach (string path in args.Skip(1))
            {
                string sha1;
                using (var stream = File.OpenRead(path))
                using (var hash = SHA1.Create())
                {
                    sha1 = string.Concat(hash.ComputeHash(stream).Select(b => b.ToString("x2")));
                }
                var info = valkyrie.GetBasicInfo(new InfoRequest(sha1, Environment.MachineName, null, registration.ApiKey, path));
                ValkyrieVerdict verdict = info.Verdict;
                if (info.Upload)
                {
                    using (var stream = File.OpenRead(path))
                    {
                        verdict = valkyrie.SubmitToAutomaticAnalysis(new SubmitToAutomaticRequest { ApiKey = registration.ApiKey }, stream, CancellationToken.None, path).Verdict;
                    }
                }
                Console.WriteLine($"{path}: {sha1} {verdict}");
            }
            return 0;
        }
    }
}
