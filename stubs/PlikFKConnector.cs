/*
 * STAND-IN, not the real system: the external bookkeeping system is a host program that is not
 * rebuilt here. This plain stand-in keeps the records it receives as JSON files in its folder (the
 * export configuration's Sciezka), one subfolder per kind of record, numbers their external ids and
 * codes itself, and answers existence checks from the files it holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using ZalleVia.Interfaces;

namespace GoNetEksport
{
    public class PlikFKConnector : FKConnector
    {
        private readonly string katalog;
        private readonly ILogger logger;

        public PlikFKConnector(string katalog, ILogger logger)
        {
            this.katalog = katalog;
            this.logger = logger;
        }

        public override bool Connect()
        {
            return Directory.Exists(katalog);
        }

        public override void Disconnect()
        {
        }

        /// <summary>
        /// Logs the folder and how many records of each kind it holds, one kind to a line.
        /// </summary>
        public override void OnTest()
        {
            logger.Info($"katalog: {katalog}");
            foreach (string dir in Directory.GetDirectories(katalog).Order())
            {
                logger.Info($"{Path.GetFileName(dir)}: {Directory.GetFiles(dir, "*.json").Length}");
            }
        }

        private record Zapis(int Id, string ExxKod, string Kod, JsonElement Dane);

        /// <summary>
        /// Finds a record of the kind by its source code; gives its external id and code.
        /// </summary>
        public bool Istnieje(string rodzaj, string kod, out int id, out string exxkod)
        {
            string dir = Path.Combine(katalog, rodzaj);
            var zapis = Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*.json").Select(f => JsonSerializer.Deserialize<Zapis>(File.ReadAllText(f))).FirstOrDefault(z => z.Kod == kod)
                : null;
            id = zapis?.Id ?? -1;
            exxkod = zapis?.ExxKod ?? "";
            return zapis != null;
        }

        /// <summary>
        /// Stores a new record of the kind under the next id, with the code "PREFIX/id".
        /// </summary>
        public int Dodaj(string rodzaj, string prefix, string kod, object dane, out string exxkod)
        {
            string dir = Directory.CreateDirectory(Path.Combine(katalog, rodzaj)).FullName;
            int id = Directory.GetFiles(dir, "*.json").Length + 1;
            exxkod = $"{prefix}/{id}";
            File.WriteAllText(Path.Combine(dir, $"{id}.json"), JsonSerializer.Serialize(new Zapis(id, exxkod, kod, JsonSerializer.SerializeToElement(dane))));
            return id;
        }
    }
}
