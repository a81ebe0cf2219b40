// Stand-in for SQL Server: a TDS server on a loopback port that hands each statement to SQLite
// (through TSql) and answers with the real rows. No TLS, one SQLite file, schema applied when the file is new.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace ValdeRel.Stubs;

public sealed class SqlServerStandIn
{
    const int PaketBoyu = 4096;
    const byte Int = 0x26, Float = 0x6D, NVarChar = 0xE7;
    static readonly byte[] Harmanlama = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly TcpListener dinleyici;
    readonly string baglanti;

    public int Port => ((IPEndPoint)dinleyici.LocalEndpoint).Port;

    public SqlServerStandIn(int port, string dbDosyasi, string semaDosyasi)
    {
        bool yeni = !File.Exists(dbDosyasi);
        baglanti = new SqliteConnectionStringBuilder { DataSource = dbDosyasi, Pooling = false }.ToString();
        if (yeni)
        {
            using SqliteConnection db = new(baglanti);
            db.Open();
            using SqliteCommand komut = db.CreateCommand();
            komut.CommandText = TSql.Cevir(File.ReadAllText(semaDosyasi));
            komut.ExecuteNonQuery();
        }
        dinleyici = new TcpListener(IPAddress.Loopback, port);
        dinleyici.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient istemci = await dinleyici.AcceptTcpClientAsync();
                _ = Task.Run(() => Oturum(istemci));
            }
        });
    }

    async Task Oturum(TcpClient istemci)
    {
        using (istemci)
        using (SqliteConnection db = new(baglanti))
        {
            db.Open();
            NetworkStream ag = istemci.GetStream();
            try
            {
                while (true)
                {
                    (byte tur, byte[] mesaj) = await MesajOku(ag);
                    MemoryStream cevap = new();
                    BinaryWriter w = new(cevap, Encoding.Unicode);
                    switch (tur)
                    {
                        case 0x12: w.Write(Prelogin); break;
                        case 0x10: Login(w); break;
                        case 0x01:
                            int baslik = BitConverter.ToInt32(mesaj, 0);
                            Calistir(w, db, Encoding.Unicode.GetString(mesaj, baslik, mesaj.Length - baslik), new());
                            break;
                        case 0x03: Rpc(w, db, mesaj); break;
                        // Any other packet type, such as an attention (cancel) request, ends the
                        // session instead of being answered as SQL Server would.
                        default: return;
                    }
                    await MesajYaz(ag, cevap.ToArray());
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
        }
    }

    static async Task<(byte, byte[])> MesajOku(NetworkStream ag)
    {
        MemoryStream mesaj = new();
        byte[] baslik = new byte[8];
        while (true)
        {
            await ag.ReadExactlyAsync(baslik);
            byte[] govde = new byte[BinaryPrimitives.ReadUInt16BigEndian(baslik.AsSpan(2)) - 8];
            await ag.ReadExactlyAsync(govde);
            mesaj.Write(govde);
            if ((baslik[1] & 0x01) != 0) return (baslik[0], mesaj.ToArray());
        }
    }

    static async Task MesajYaz(NetworkStream ag, byte[] veri)
    {
        byte paketNo = 1;
        for (int bas = 0; bas < veri.Length || bas == 0; bas += PaketBoyu - 8)
        {
            int boy = Math.Min(PaketBoyu - 8, veri.Length - bas);
            bool son = bas + boy >= veri.Length;
            byte[] paket = new byte[boy + 8];
            paket[0] = 0x04;
            paket[1] = (byte)(son ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(paket.AsSpan(2), (ushort)paket.Length);
            paket[6] = paketNo++;
            Array.Copy(veri, bas, paket, 8, boy);
            await ag.WriteAsync(paket);
            if (son) break;
        }
    }

    // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
    static readonly byte[] Prelogin =
    {
        0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
        0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00
    };

    /// <summary>
    /// Ignores the login packet: any user name and password is accepted and the database is always
    /// reported as master, whereas SQL Server checks credentials and honours the requested
    /// database.
    /// </summary>
    static void Login(BinaryWriter w)
    {
        Token(w, 0xE3, t => { t.Write((byte)1); BVarChar(t, "master"); BVarChar(t, "master"); });
        Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(Harmanlama); t.Write((byte)0); });
        Token(w, 0xE3, t => { t.Write((byte)4); BVarChar(t, "4096"); BVarChar(t, "4096"); });
        Token(w, 0xAD, t =>
        {
            t.Write((byte)1);
            t.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(t, "ValdeRel SQL Server stand-in");
            t.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
        });
        Done(w, 0, 0, 0);
    }

    // sp_executesql: the statement, the declarations, then one value per parameter
    static void Rpc(BinaryWriter w, SqliteConnection db, byte[] m)
    {
        int p = BitConverter.ToInt32(m, 0);
        p += BitConverter.ToUInt16(m, p) == 0xFFFF ? 4 : 2 + 2 * BitConverter.ToUInt16(m, p);
        p += 2;
        List<(string Ad, object? Deger)> degerler = new();
        while (p < m.Length)
        {
            string ad = Encoding.Unicode.GetString(m, p + 1, 2 * m[p]);
            p += 2 + 2 * m[p];
            byte tip = m[p++];
            object? deger;
            if (tip == NVarChar)
            {
                p += 7;
                ushort boy = BitConverter.ToUInt16(m, p);
                p += 2;
                deger = boy == 0xFFFF ? null : Encoding.Unicode.GetString(m, p, boy);
                p += boy == 0xFFFF ? 0 : boy;
            }
            else if (tip == Int)
            {
                byte boy = m[p + 1];
                p += 2;
                deger = boy switch { 0 => null, 1 => m[p], 2 => BitConverter.ToInt16(m, p), 4 => BitConverter.ToInt32(m, p), _ => BitConverter.ToInt64(m, p) };
                p += boy;
            }
            else throw new NotSupportedException($"Parametre tipi 0x{tip:X2}");
            degerler.Add((ad, deger));
        }
        // The procedure name is skipped, so every RPC runs as sp_executesql with its first
        // parameter as the statement.
        Calistir(w, db, (string)degerler[0].Deger!, degerler.Skip(2).ToList());
    }

    static void Calistir(BinaryWriter w, SqliteConnection db, string sql, List<(string Ad, object? Deger)> parametreler)
    {
        List<(string[] Adlar, List<object[]> Satirlar)> sonuclar = new();
        int etkilenen;
        try
        {
            using SqliteCommand komut = db.CreateCommand();
            komut.CommandText = TSql.Cevir(sql);
            foreach ((string ad, object? deger) in parametreler) komut.Parameters.AddWithValue(ad, deger ?? DBNull.Value);
            using SqliteDataReader okuyucu = komut.ExecuteReader();
            do
            {
                if (okuyucu.FieldCount == 0) continue;
                List<object[]> satirlar = new();
                while (okuyucu.Read())
                {
                    object[] satir = new object[okuyucu.FieldCount];
                    okuyucu.GetValues(satir);
                    satirlar.Add(satir);
                }
                sonuclar.Add((Enumerable.Range(0, okuyucu.FieldCount).Select(okuyucu.GetName).ToArray(), satirlar));
            } while (okuyucu.NextResult());
            etkilenen = okuyucu.RecordsAffected;
        }
        catch (Exception e) when (e is SqliteException or InvalidOperationException)
        {
            Token(w, 0xAA, t =>
            {
                // Every error goes out as number 50000, state 1, severity 16 with the SQLite
                // message, not with SQL Server's own error numbers.
                t.Write(50000);
                t.Write((byte)1);
                t.Write((byte)16);
                t.Write((ushort)e.Message.Length);
                t.Write(Encoding.Unicode.GetBytes(e.Message));
                BVarChar(t, "");
                BVarChar(t, "");
                t.Write(1);
            });
            Done(w, 0x0002, 0, 0);
            return;
        }
        for (int s = 0; s < sonuclar.Count; s++) Sonuc(w, sonuclar[s].Adlar, sonuclar[s].Satirlar, s < sonuclar.Count - 1);
        if (sonuclar.Count == 0) Done(w, 0x0010, 0, Math.Max(etkilenen, 0));
    }

    // COLMETADATA, ROW..., DONE. Whole numbers go out as int, other numbers as float, the rest as nvarchar.
    static void Sonuc(BinaryWriter w, string[] adlar, List<object[]> satirlar, bool dahaVar)
    {
        byte[] tipler = new byte[adlar.Length];
        for (int i = 0; i < adlar.Length; i++)
        {
            IEnumerable<object> degerler = satirlar.Select(s => s[i]).Where(d => d is not DBNull);
            // Column types come from the returned values rather than declared types, so a column
            // with only nulls or no rows is sent as int.
            tipler[i] = !degerler.All(d => d is long or double) ? NVarChar
                : degerler.All(d => Convert.ToDouble(d) is double x && x == Math.Floor(x) && x >= int.MinValue && x <= int.MaxValue) ? Int : Float;
        }
        w.Write((byte)0x81);
        w.Write((ushort)adlar.Length);
        for (int i = 0; i < adlar.Length; i++)
        {
            w.Write(0);
            w.Write((ushort)0x0001);
            w.Write(tipler[i]);
            if (tipler[i] == NVarChar) { w.Write((ushort)8000); w.Write(Harmanlama); }
            else w.Write((byte)(tipler[i] == Int ? 4 : 8));
            BVarChar(w, adlar[i]);
        }
        foreach (object[] satir in satirlar)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < satir.Length; i++)
            {
                if (satir[i] is DBNull) { if (tipler[i] == NVarChar) w.Write((ushort)0xFFFF); else w.Write((byte)0); }
                else if (tipler[i] == Int) { w.Write((byte)4); w.Write(Convert.ToInt32(satir[i])); }
                else if (tipler[i] == Float) { w.Write((byte)8); w.Write(Convert.ToDouble(satir[i])); }
                else
                {
                    byte[] metin = Encoding.Unicode.GetBytes(Convert.ToString(satir[i], System.Globalization.CultureInfo.InvariantCulture)!);
                    w.Write((ushort)metin.Length);
                    w.Write(metin);
                }
            }
        }
        Done(w, (ushort)(0x0010 | (dahaVar ? 0x0001 : 0)), 0x00C1, satirlar.Count);
    }

    static void Done(BinaryWriter w, ushort durum, ushort komut, long satir)
    {
        w.Write((byte)0xFD);
        w.Write(durum);
        w.Write(komut);
        w.Write(satir);
    }

    static void Token(BinaryWriter w, byte token, Action<BinaryWriter> govde)
    {
        MemoryStream icerik = new();
        govde(new BinaryWriter(icerik, Encoding.Unicode));
        w.Write(token);
        w.Write((ushort)icerik.Length);
        w.Write(icerik.ToArray());
    }

    static void BVarChar(BinaryWriter w, string metin)
    {
        w.Write((byte)metin.Length);
        w.Write(Encoding.Unicode.GetBytes(metin));
    }
}
