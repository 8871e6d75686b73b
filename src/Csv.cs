using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GarriRia
{
    // CSV mit CRLF und UTF-8 (BOM), lässt sich mit Excel öffnen.
    // Hinweis: Spalten sind mit ";" getrennt.
    public static class Csv
    {
        // Trennzeichen, Anführungszeichen und Zeilenumbrüche im Zellwert würden die
        // Datei zerreißen.
        public static string Cell(string v)
        {
            if (v == null) v = "";
            v = v.Replace("\r", " ").Replace("\n", " ");
            // Formelzelle verhindern, denn Excel führt "=cmd|'/c calc'!A0" beim normalen
            // Anklicken aus. Ein vorangestelltes Apostroph nimmt Excel als absichtlichen
            // Text-Marker, also muss das nicht auffallen.
            if (v.Length > 0 && "=+-@\t".IndexOf(v[0]) >= 0) v = "'" + v;
            if (v.IndexOfAny(new char[] { ';', '"' }) >= 0)
            {
                v = "\"" + v.Replace("\"", "\"\"") + "\"";
            }
            return v;
        }

        public static string Build(IEnumerable<Finding> findings)
        {
            var sb = new StringBuilder();
            sb.Append("Schweregrad;Typ;Pfad;Name;Pfadlänge;Probleme;Vorgeschlagener neuer Name;Hinweis zum Vorschlag\r\n");
            foreach (Finding f in findings)
            {
                sb.Append(Cell(f.Max.ToString())).Append(';');
                sb.Append(f.IsDirectory ? "Ordner" : "Datei").Append(';');
                sb.Append(Cell(f.FullPath)).Append(';');
                sb.Append(Cell(f.Name)).Append(';');
                sb.Append(f.PathLength).Append(';');
                sb.Append(Cell(f.LongText)).Append(';');
                sb.Append(Cell(f.Suggested)).Append(';');
                sb.Append(Cell(f.Note)).Append("\r\n");
            }
            return sb.ToString();
        }

        public static void Save(string path, IEnumerable<Finding> findings)
        {
            File.WriteAllText(path, Build(findings), new UTF8Encoding(true));
        }
    }
}
