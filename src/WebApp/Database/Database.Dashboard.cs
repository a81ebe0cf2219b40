/*
 * Builds the dashboard's counting and listing queries over the rental table and runs them through
 * Satirlar, which returns each row as a column-name-to-string dictionary. A branch code of "0"
 * means all branches. Any other code adds an equality filter through SubeKosulu and a matching
 * @subedev parameter in Satirlar, so both must receive the same code. The scalar helpers read the
 * first column of the first row and turn an empty result into "" or 0.
 */
using System.Globalization;
using Microsoft.Data.SqlClient;

namespace ValdeRel.Database
{
    // HomeController'ın dashboard verileri
    public partial class Database
    {
        /// <summary>
        /// Counts a rental only when it is not deleted and its BIT_TARIHI is none of these three
        /// texts; in the test rows, 34AA5, whose BIT_TARIHI is 'Uzatma', is left out for this
        /// reason.
        /// </summary>
        private const string KiraKosulu = "[BIT_TARIHI] NOT IN ('Birebir Gün-Gün','Uzatma','Araç Takası') AND [SILINEN_KAYIT] != '1'";

        public string SyncExecuteScalarString(string sql)
        {
            return Satirlar(sql).FirstOrDefault()?.Values.FirstOrDefault() ?? "";
        }

        public decimal SyncExecuteScalarDecimal(string sql)
        {
            string deger = SyncExecuteScalarString(sql);
            // NumberStyles.Float with the invariant culture reads the "." that Satirlar writes, so
            // "2500.5" becomes 2500.5; a NULL arrives here as "" and gives 0.
            return deger == "" ? 0 : decimal.Parse(deger, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public decimal GetFiloUcreti()
        {
            // With the test fleet this is 1000 + 1000 + three zeros = 2000; the deleted 34AA9
            // (5000) is left out.
            return SyncExecuteScalarDecimal("SELECT ISNULL(SUM([KIRA_UCRETI]), 0) FROM [tblfilo] WHERE [SILINEN_KAYIT] != '1'");
        }

        // GetDashboardDetay'daki her tipin bugünkü sayısı, aynı koşullarla
        public List<Dictionary<string, string>> DashboardVerileriAlWithSube(string subedev)
        {
            // Kept as a full subquery that ends in its WHERE clause, so TUM_REZERVASYONLAR can
            // append one more AND; in the test rows today's starts are 34AA1 and 34AA2, giving 2.
            string kiralar = $"SELECT COUNT(*) FROM [tblrenta] WHERE CAST([TARIH01] AS DATE) = @BUGUN AND {KiraKosulu}{SubeKosulu(subedev, "[SUBEDEV]")}";
            // ESKI_BORC sums the balances of customers who have an older rental with a contract;
            // IN counts C2 once even though it has two such rows, so the test gets 250.
            string sql = $@"DECLARE @BUGUN DATE = CAST(GETDATE() AS DATE);
                SELECT ({kiralar}) as TUM_KIRALAR,
                (SELECT COUNT(*) FROM [tblrenta] WHERE CAST([BIT_TARIHI] AS DATE) = @BUGUN AND [DURUM]='0' AND [SILINEN_KAYIT] != '1'{SubeKosulu(subedev, "ISNULL([DONUSSUBEDEV], [SUBEDEV])")}) as DONUS,
                ({kiralar} AND [DURUM] IN ('0','11')) as TUM_REZERVASYONLAR,
                (SELECT ISNULL(SUM(u.[BAKIYE]), 0) FROM [vwareport5] as u
                    WHERE u.CARI_FIRMA_KODU IN (SELECT r.CARIKOD FROM [tblrenta] as r
                    WHERE r.SILINEN_KAYIT != '1' AND r.ACIKLAMA2<>'' AND r.SOZLESME<>''
                    AND CAST([TARIH01] AS DATE) < @BUGUN{SubeKosulu(subedev, "r.[SUBEDEV]")})) as ESKI_BORC";
            return Satirlar(sql, subedev);
        }

        public List<Dictionary<string, string>> TakvimVerileriAlWithSube(string subedev)
        {
            return Satirlar($"SELECT [PLAKA], [TARIH01], [BIT_TARIHI], [DURUM] FROM [tblrenta] WHERE [SILINEN_KAYIT] != '1'{SubeKosulu(subedev, "[SUBEDEV]")}", subedev);
        }

        public List<Dictionary<string, string>> RezervasyonKaynakDagilimiWithSube(string subedev)
        {
            return Satirlar($"SELECT [KAYNAK], COUNT(*) as ADET FROM [tblrenta] WHERE [DURUM] = '11' AND [SILINEN_KAYIT] != '1'{SubeKosulu(subedev, "[SUBEDEV]")} GROUP BY [KAYNAK]", subedev);
        }

        public List<Dictionary<string, string>> FinansalOzetVerileriAlWithSube(string subedev)
        {
            DateTime ayBasi = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            string sube = SubeKosulu(subedev, "[SUBEDEV]");
            // Revenue uses a half-open range from the first of this month up to, but not
            // including, the first of the next, and AddMonths rolls December into January;
            // ACIK_BAKIYE has no branch filter.
            string sql = $@"SELECT
                (SELECT ISNULL(SUM([SON_TUTAR]), 0) FROM [tblrenta] WHERE [RENTA_BASLAMA_TARIHI] >= '{ayBasi:yyyy-MM-dd}' AND [RENTA_BASLAMA_TARIHI] < '{ayBasi.AddMonths(1):yyyy-MM-dd}' AND [SILINEN_KAYIT] != '1'{sube}) as AYLIK_GELIR,
                (SELECT COUNT(*) FROM [tblrenta] WHERE [FATURALANDI] = '0' AND [SILINEN_KAYIT] != '1'{sube}) as FATURASIZ,
                (SELECT ISNULL(SUM([BAKIYE]), 0) FROM [vwareport5]) as ACIK_BAKIYE";
            return Satirlar(sql, subedev);
        }

        private static string SubeKosulu(string subedev, string sutun)
        {
            // The leading space lets the result follow a condition directly; "0" yields nothing,
            // which matches Satirlar leaving @subedev unset.
            return subedev != "0" ? $" AND {sutun} = @subedev" : "";
        }

        // Her satır: sütun adı -> değer
        internal List<Dictionary<string, string>> Satirlar(string sql, string subedev = "0")
        {
            List<Dictionary<string, string>> satirlar = new List<Dictionary<string, string>>();
            using (SqlConnection con = new(lisans_ConnectString()))
            using (SqlCommand cmd = new(sql, con))
            {
                if (subedev != "0")
                {
                    cmd.Parameters.AddWithValue("@subedev", subedev);
                }
                con.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Dictionary<string, string> satir = new Dictionary<string, string>();
                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            // Convert.ToString turns DBNull into "", and a repeated column name
                            // overwrites the earlier value.
                            satir[dr.GetName(i)] = Convert.ToString(dr.GetValue(i), CultureInfo.InvariantCulture) ?? "";
                        }
                        satirlar.Add(satir);
                    }
                }
            }
            return satirlar;
        }
    }
}
