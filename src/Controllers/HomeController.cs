/*
 * Serves the dashboard pages and the data behind their widgets, as JSON or as a partial view. Most
 * endpoints take a tumSubeler flag that forces the branch value "0" instead of the SUBEDEV claim.
 * In the SQL shown here, 0 switches the branch filter off. The endpoints then either hand the
 * value to a _Database helper and serialize its rows with Newtonsoft, or run SQL themselves on a
 * connection from _Database.lisans_ConnectString(). GetDashboardDetay builds modal rows per tip,
 * and GetSubePerformans computes four monthly windows and a planned-revenue figure.
 * GetKritikUyarilar counts maintenance and insurance warnings. Each tblrenta query here skips rows
 * whose SILINEN_KAYIT is '1'.
 */
using System.Globalization;
using ValdeRel.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using ValdeRel.Database;

namespace ValdeRel.Controllers
{
    public partial class HomeController : Controller
    {
        #region Dashboard Sayfaları

        /// <summary>
        /// The default dashboard action renders the view named Index_test. The view named Index is
        /// served by Index2.
        /// </summary>
        public IActionResult Index()
        {
            return View("Index_test");
        }

        public IActionResult Index2()
        {
            return View("Index");
        }


        public IActionResult Index3()
        {
            return View("Index_3");
        }

        #endregion

        #region Dashboard API - Detay Liste

        [HttpGet]
        public async Task<IActionResult> GetDashboardDetay(string tarih, string tip, bool tumSubeler = false)
        {
            // Builds the rows for one tip and renders them through _DashboardModal. An
            // unrecognised tip opens the connection, adds nothing and renders an empty list. Any
            // exception switches the response to JSON.
            try
            {
                // Used only by ESKI_BORC, as that row's kategoriNo. It is empty when the claim is
                // absent.
                string cariKod = User.FindFirst("FirmaCARIKOD")?.Value ?? "";
                int subedev = 0;
                if (!tumSubeler)
                {
                    // TryParse leaves subedev at 0 when the claim is missing or not an integer.
                    // Because "@subedev = 0" disables the branch filter, such a user sees every
                    // branch, the same as with tumSubeler.
                    int.TryParse(User.FindFirst("SUBEDEV")?.Value, out subedev);
                    Console.WriteLine($"🏢 Şube filtresi: SUBEDEV = {subedev}");
                }
                else
                {
                    Console.WriteLine("🏢 Tüm cihazlar açık");
                }

                List<object> liste = new();
                // An HTML fragment appended to every title, so the titles carry markup only when
                // all branches are requested.
                string titleSuffix = tumSubeler ? "<span style='font-size:12px; color:#28a745;'> (Tüm Cihazlar)</span>" : "";

                // One connection serves whichever tip branch runs, and is disposed before the
                // partial view is returned.
                using (SqlConnection con = new(_Database.lisans_ConnectString()))
                {
                    await con.OpenAsync();

                    // TUM_KIRALAR - Renta olan bugün
                    if (tip == "TUM_KIRALAR")
                    {
                        // Counts rentals whose TARIH01 day equals tarih, excluding rows whose
                        // BIT_TARIHI holds one of the three listed texts. The counts are split by
                        // DURUM '0', '3' and '11' and by an empty or missing EFATURA. SUM over no
                        // rows is NULL, so ISNULL turns it into 0. COUNT(*) guarantees one row, so
                        // Convert.ToInt32 never meets DBNull here.
                        string sql = @"SELECT 
                            COUNT(*) as toplam,
                            ISNULL(SUM(CASE WHEN [DURUM]='0' THEN 1 ELSE 0 END), 0) as renk0,
                            ISNULL(SUM(CASE WHEN [DURUM]='3' THEN 1 ELSE 0 END), 0) as renk3,
                            ISNULL(SUM(CASE WHEN [DURUM]='11' THEN 1 ELSE 0 END), 0) as renk11,
                            ISNULL(SUM(CASE WHEN [EFATURA] IS NULL OR [EFATURA] IN ('0','') THEN 1 ELSE 0 END), 0) as faturaYok
                            FROM [tblrenta] 
                            WHERE CAST([TARIH01] AS DATE) = CAST(@tarih AS DATE)
                            AND [BIT_TARIHI] NOT IN ('Birebir Gün-Gün','Uzatma','Araç Takası')
                            AND [SILINEN_KAYIT] != '1'
                            AND (@subedev = 0 OR [SUBEDEV] = @subedev)";

                        using (SqlCommand cmd = new(sql, con))
                        {
                            // tarih goes as nvarchar and SQL Server converts it with CAST. An
                            // unparseable string raises a SqlException, which ends in the JSON
                            // error reply below.
                            cmd.Parameters.AddWithValue("@tarih", tarih);
                            cmd.Parameters.AddWithValue("@subedev", subedev);

                            using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                            {
                                if (await dr.ReadAsync())
                                {
                                    // Both rows come from the same counts. The first carries all
                                    // four counters under kategoriNo "0". The second repeats only
                                    // the '3' and '11' counts, with acik and faturaYok set to 0,
                                    // under "all".
                                    liste.Add(new
                                    {
                                        title = "Rez. Bekleyen" + titleSuffix,
                                        kategoriNo = "0",
                                        acik = Convert.ToInt32(dr["renk0"]),
                                        cikis = Convert.ToInt32(dr["renk3"]),
                                        rezervasyon = Convert.ToInt32(dr["renk11"]),
                                        faturaYok = Convert.ToInt32(dr["faturaYok"])
                                    });

                                    liste.Add(new
                                    {
                                        title = "Aktif Kira - Kapatılmamış" + titleSuffix,
                                        kategoriNo = "all",
                                        acik = 0,
                                        cikis = Convert.ToInt32(dr["renk3"]),
                                        rezervasyon = Convert.ToInt32(dr["renk11"]),
                                        faturaYok = 0
                                    });
                                }
                            }
                        }
                    }

                    // DONUS - Dönüş olan bugün
                    else if (tip == "DONUS")
                    {
                        // SUBEDEV: DONUSSUBEDEV varsa onu, yoksa SUBEDEV kullan
                        string sql = @"SELECT 
                            COUNT(*) as toplam,
                            ISNULL(SUM(CASE WHEN [FATURALANDI]='1' THEN 1 ELSE 0 END), 0) as faturali,
                            ISNULL(SUM(CASE WHEN [FATURALANDI]='0' THEN 1 ELSE 0 END), 0) as faturasiz
                            FROM [tblrenta] 
                            WHERE CAST([BIT_TARIHI] AS DATE) = CAST(@tarih AS DATE)
                            AND [DURUM]='0' 
                            AND [SILINEN_KAYIT] != '1'
                            AND (@subedev = 0 OR ISNULL([DONUSSUBEDEV], [SUBEDEV]) = @subedev)";

                        // Here the day is matched on BIT_TARIHI with DURUM '0'. faturali and
                        // faturasiz count FATURALANDI values of '1' and '0' only, so a row with
                        // any other or NULL value falls in neither.
                        using (SqlCommand cmd = new(sql, con))
                        {
                            cmd.Parameters.AddWithValue("@tarih", tarih);
                            cmd.Parameters.AddWithValue("@subedev", subedev);

                            using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                            {
                                if (await dr.ReadAsync())
                                {
                                    // In this row acik holds the invoiced count and faturaYok the
                                    // uninvoiced one.
                                    liste.Add(new
                                    {
                                        title = "Kapatılan" + titleSuffix,
                                        kategoriNo = "all",
                                        acik = Convert.ToInt32(dr["faturali"]),
                                        rezervasyon = 0,
                                        cikis = 0,
                                        faturaYok = Convert.ToInt32(dr["faturasiz"])
                                    });
                                }
                            }
                        }
                    }

                    // TUM_REZERVASYONLAR - Yarın renk 0 ve 11
                    else if (tip == "TUM_REZERVASYONLAR")
                    {
                        // tarih may carry two comma-separated values. "x,y" gives tarih1 "x" and
                        // tarih2 "y"; a single value leaves tarih2 empty; anything after a second
                        // comma is ignored. A null tarih throws on Split, and the catch below
                        // handles it.
                        string[] tarihlerArray = tarih.Split(',');
                        string tarih1 = tarihlerArray.Length > 0 ? tarihlerArray[0].Trim() : tarih;
                        string tarih2 = tarihlerArray.Length > 1 ? tarihlerArray[1].Trim() : "";

                        string sql = @"SELECT 
                            COUNT(*) as toplam,
                            ISNULL(SUM(CASE WHEN [DURUM]='0' THEN 1 ELSE 0 END), 0) as renk0,
                            ISNULL(SUM(CASE WHEN [DURUM]='11' THEN 1 ELSE 0 END), 0) as renk11
                            FROM [tblrenta] 
                            WHERE (CAST([TARIH01] AS DATE) = CAST(@tarih1 AS DATE)";

                        // The OR is appended inside the parenthesis opened in the base SQL, which
                        // the ") AND" below closes. The second date therefore widens only the date
                        // test, not the other filters.
                        if (!string.IsNullOrEmpty(tarih2))
                        {
                            sql += " OR CAST([TARIH01] AS DATE) = CAST(@tarih2 AS DATE)";
                        }

                        sql += @") AND [BIT_TARIHI] NOT IN ('Birebir Gün-Gün','Uzatma','Araç Takası')
                            AND [SILINEN_KAYIT] != '1'
                            AND (@subedev = 0 OR [SUBEDEV] = @subedev)";

                        using (SqlCommand cmd = new(sql, con))
                        {
                            cmd.Parameters.AddWithValue("@tarih1", tarih1);
                            // The @tarih2 parameter is added under the same condition as its SQL
                            // clause, so the command never references a parameter it was not
                            // given.
                            if (!string.IsNullOrEmpty(tarih2))
                            {
                                cmd.Parameters.AddWithValue("@tarih2", tarih2);
                            }
                            cmd.Parameters.AddWithValue("@subedev", subedev);

                            using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                            {
                                if (await dr.ReadAsync())
                                {
                                    liste.Add(new
                                    {
                                        title = "Tüm Rezervasyonlar" + titleSuffix,
                                        kategoriNo = "all",
                                        acik = Convert.ToInt32(dr["renk0"]),
                                        cikis = 0,
                                        rezervasyon = Convert.ToInt32(dr["renk11"]),
                                        faturaYok = 0
                                    });
                                }
                            }
                        }
                    }

                    // ESKI_BORC - Seçilen tarihten önceki bakiyelerin toplamı
                    else if (tip == "ESKI_BORC")
                    {
                        // The inner query finds, per CARIKOD, the earliest non-deleted rental
                        // before tarih that has both ACIKLAMA2 and SOZLESME filled. The outer join
                        // sums the BAKIYE of those customers from vwareport5 and keeps the
                        // earliest such date. With no matching customer, the aggregate still
                        // returns one row, but with oncekiTarih NULL.
                        string sql = @"SELECT 
                            MIN(r.oncekiTarih) as oncekiTarih, 
                            SUM(u.[BAKIYE]) as toplam 
                            FROM [vwareport5] as u
                            INNER JOIN (SELECT r.CARIKOD, MIN(CAST([TARIH01] AS DATE)) as oncekiTarih FROM [tblrenta] as r
                            WHERE r.SILINEN_KAYIT != '1' 
                            AND r.ACIKLAMA2<>'' 
                            AND r.SOZLESME<>''
                            AND CAST([TARIH01] AS DATE) < CAST(@tarih AS DATE)
                            AND (@subedev = 0 OR r.[SUBEDEV] = @subedev)
                            GROUP BY r.CARIKOD) as r ON (u.CARI_FIRMA_KODU=r.CARIKOD)";

                        using (SqlCommand cmd = new(sql, con))
                        {
                            cmd.Parameters.AddWithValue("@tarih", tarih);
                            cmd.Parameters.AddWithValue("@subedev", subedev);

                            using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                            {
                                // The DBNull test on oncekiTarih drops the row entirely when no
                                // customer matched, so the modal receives an empty list for this
                                // tip.
                                if (await dr.ReadAsync() && dr["oncekiTarih"] != DBNull.Value)
                                {
                                    decimal toplam = Convert.ToDecimal(dr["toplam"] ?? 0);

                                    // tutar uses tr-TR grouping with no decimals. For example,
                                    // 1234567.6 becomes "1.234.568 ₺", because N0 rounds.
                                    liste.Add(new
                                    {
                                        title = "Eski Tarihli Bakiyeler" + titleSuffix,
                                        kategoriNo = cariKod,
                                        acik = 0,
                                        cikis = 0,
                                        rezervasyon = 0,
                                        faturaYok = 0,
                                        tutar = toplam.ToString("N0", new CultureInfo("tr-TR")) + " ₺"
                                    });
                                }
                            }
                        }
                    }
                }

                return PartialView("_DashboardModal", liste);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Modal HATA: {ex.Message}");
                // On failure the reply is a JSON object with success false and the exception
                // message, rather than the partial's HTML.
                return Json(new { success = false, message = ex.Message });
            }
        }

        #endregion

        #region Takvim API

        public IActionResult GetTakvimVerileri(bool tumSubeler = false)
        {
            // The SUBEDEV claim is passed through as text, not parsed as in GetDashboardDetay. A
            // missing claim becomes "0", the same value tumSubeler forces.
            string subedev = tumSubeler ? "0" : (User.FindFirst("SUBEDEV")?.Value ?? "0");
            List<Dictionary<string, string>> TakvimData = _Database.TakvimVerileriAlWithSube(subedev);
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(TakvimData);
            return Content(json, "application/json");
        }

        #endregion

        #region Dashboard API Methods

        [HttpGet]
        public IActionResult GetDashboardVerileri(bool tumSubeler = false)
        {
            string subedev = tumSubeler ? "0" : (User.FindFirst("SUBEDEV")?.Value ?? "0");
            List<Dictionary<string, string>> DashboardData = _Database.DashboardVerileriAlWithSube(subedev);
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(DashboardData);
            return Content(json, "application/json");
        }

        [HttpGet]
        public IActionResult GetSubePerformans()
        {
            int subedev = 0;
            // A missing or non-numeric claim leaves 0, which drops the SUBEDEV clause everywhere
            // below.
            int.TryParse(User.FindFirst("SUBEDEV")?.Value, out subedev);

            DateTime now = DateTime.Now;
            // Each window runs from a month's 1st to the day before the next month's 1st.
            // AddDays(-1) gives the right last day for any month length; February ends on the 28th
            // or 29th. December rolls over into January of the next year.
            DateTime buAyBasi = new DateTime(now.Year, now.Month, 1);
            DateTime gelecekAy1Basi = buAyBasi.AddMonths(1);
            DateTime gelecekAy2Basi = buAyBasi.AddMonths(2);
            DateTime gelecekAy3Basi = buAyBasi.AddMonths(3);

            // MMMM is rendered with the current thread culture, so the month labels follow the
            // request's culture.
            string[] aylar = {
                $"{now:MMMM} {now.Year}",
                $"{gelecekAy1Basi:MMMM} {gelecekAy1Basi.Year}",
                $"{gelecekAy2Basi:MMMM} {gelecekAy2Basi.Year}",
                $"{gelecekAy3Basi:MMMM} {gelecekAy3Basi.Year}"
            };

            decimal toplamFiloUcreti = _Database.GetFiloUcreti();

            List<(DateTime Basi, DateTime Sonu)> aylikAraliklar = new List<(DateTime, DateTime)>
    {
        (buAyBasi, gelecekAy1Basi.AddDays(-1)),
        (gelecekAy1Basi, gelecekAy2Basi.AddDays(-1)),
        (gelecekAy2Basi, gelecekAy3Basi.AddDays(-1)),
        (gelecekAy3Basi, gelecekAy3Basi.AddMonths(1).AddDays(-1))
    };

            List<Dictionary<string, string>> performans = new List<Dictionary<string, string>>();

            foreach (var aralik in aylikAraliklar)
            {
                // A rental overlaps the window when it starts on or before the window's last day
                // and ends on or after its first day. A NULL BIT_TARIHI counts as still running.
                // The dates are inlined as yyyy-MM-dd literals, and the integer branch is inlined
                // in quotes.
                string baseWhere = $@" WHERE (RENTA_BASLAMA_TARIHI <= '{aralik.Sonu:yyyy-MM-dd}' 
                      AND (BIT_TARIHI >= '{aralik.Basi:yyyy-MM-dd}' OR BIT_TARIHI IS NULL))
                      AND SILINEN_KAYIT != '1'"
                      + (subedev > 0 ? $" AND SUBEDEV = '{subedev}'" : "");

                // Each month adds KIRADA (overlapping rentals), TOPLAMGELIR (their SON_TUTAR sum,
                // 0 when empty) and RENKLIST. RENKLIST holds per-DURUM counts excluding '2', as a
                // string built by BirSonrakiSatirAl.
                performans.Add(
                    new Dictionary<string, string>
                    {
                { "KIRADA", _Database.SyncExecuteScalarString($"SELECT COUNT(*) FROM tblrenta{baseWhere}") },
                { "TOPLAMGELIR", _Database.SyncExecuteScalarString($"SELECT ISNULL(SUM(SON_TUTAR), 0) FROM tblrenta{baseWhere}") },
                { "RENKLIST", BirSonrakiSatirAl($"SELECT DURUM, COUNT(*) as ADET FROM tblrenta{baseWhere} AND DURUM <> '2' GROUP BY DURUM") }
                    }
                );
            }

            var excludedSubeler = new string[] { "CSB", "SANAYI", "MEYDANKARAHMAN", "14" };

            // Y3 Planlanan Gelir Hesaplaması
            var y3Aralik = aylikAraliklar[3];
            // Quotes each name into a list such as 'CSB','SANAYI',... for NOT IN. The exclusion
            // applies only when subedev is 0; a specific branch uses its own filter instead.
            string excludedClause = string.Join(",", excludedSubeler.Select(s => $"'{s}'"));
            string subeFilterY3 = subedev > 0 ? $"AND SUBEDEV = '{subedev}'" : // SPESİFİK ŞUBE
                                  $"AND SUBEDEV NOT IN ({excludedClause})";   // TÜM ŞUBELERDE (COMBINED)

            // Only the fourth window, three months ahead, is summed again. Unlike the monthly
            // figures above, which keep DURUM '3', this sum also excludes '3' and '2'.
            string sqlY3Tutar = $@"SELECT ISNULL(SUM(SON_TUTAR), 0) FROM tblrenta
                                  WHERE (RENTA_BASLAMA_TARIHI <= '{y3Aralik.Sonu:yyyy-MM-dd}' 
                                  AND (BIT_TARIHI >= '{y3Aralik.Basi:yyyy-MM-dd}' OR BIT_TARIHI IS NULL))
                                  AND SILINEN_KAYIT <> '1' AND DURUM <> '3' AND DURUM <> '2'
                                  {subeFilterY3}";

            string sqlY3Adet = $@"SELECT COUNT(*) FROM tblrenta
                                 WHERE (RENTA_BASLAMA_TARIHI <= '{y3Aralik.Sonu:yyyy-MM-dd}' 
                                 AND (BIT_TARIHI >= '{y3Aralik.Basi:yyyy-MM-dd}' OR BIT_TARIHI IS NULL))
                                 AND SILINEN_KAYIT <> '1' AND DURUM <> '3' AND DURUM <> '2'
                                 {subeFilterY3}";

            decimal y3Kiralik = _Database.SyncExecuteScalarDecimal(sqlY3Tutar);
            // The count comes back as a string and is converted here. It is used only as the guard
            // in the y3Bosa formula.
            int y3Adet = Convert.ToInt32(_Database.SyncExecuteScalarString(sqlY3Adet));

            // YÜZDE YÖNTEMİ
            decimal y3Bosa = (toplamFiloUcreti > 0 && y3Adet > 0) ?
                             (toplamFiloUcreti - y3Kiralik) / toplamFiloUcreti * 100 : 0;

            // y3Bosa is the unrented share of the fleet value in percent, and a quarter of it is
            // added on top. For a fleet of 100000 with 60000 rented, y3Bosa is 40, so the plan is
            // 60000 + 100000 × 0.10 = 70000. When the fleet value or the count is 0, y3Bosa is 0
            // and the plan equals y3Kiralik. Math.Max keeps the result at 0 or above.
            decimal y3Planlanan = Math.Max(0, y3Kiralik + (toplamFiloUcreti * (y3Bosa * 0.25m / 100m)));

            var mevcutAyPerformans = performans[0];
            int kiradaPer = Convert.ToInt32(mevcutAyPerformans["KIRADA"] ?? "0");
            int filoAdedi = Convert.ToInt32(_Database.SyncExecuteScalarString("SELECT COUNT(*) FROM tblfilo WHERE SILINEN_KAYIT != '1'"));
            // Compares the current month's KIRADA with the non-deleted tblfilo count. For example,
            // 30 rented of 120 vehicles gives 100 − 25 = 75. More rentals than vehicles clamps to
            // 0, and an empty fleet gives 0.
            decimal musaitPer = filoAdedi > 0 ? Math.Max(0, 100 - ((decimal)kiradaPer * 100 / filoAdedi)) : 0;

            // YIlPlanlanan and YIlPlanlanan3 carry the same value. YiShare reports the 25 percent
            // used in y3Planlanan as a constant.
            return Json(new
            {
                Aylar = aylar,
                Performans = performans,
                YIlPlanlanan = y3Planlanan,
                YIlPlanlanan3 = y3Planlanan,
                Musait = musaitPer,
                YiShare = 25
            });
        }

        [HttpGet]
        public IActionResult GetRezKaynakDagilimi(bool tumSubeler = false)
        {
            string subedev = tumSubeler ? "0" : (User.FindFirst("SUBEDEV")?.Value ?? "0");
            List<Dictionary<string, string>> DagilimData = _Database.RezervasyonKaynakDagilimiWithSube(subedev);
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(DagilimData);
            return Content(json, "application/json");
        }

        [HttpGet]
        public IActionResult GetKritikUyarilar(bool tumSubeler = false)
        {
            string subedev = tumSubeler ? "0" : (User.FindFirst("SUBEDEV")?.Value ?? "0");

            try
            {
                // The branch clause and its parameter are both added only when subedev is not "0".
                // The claim text goes in as a string parameter.
                string subeFilter = subedev != "0" ? "AND [SUBEDEV] = @subedev" : "";
                // Distinct PLAKA/KM pairs of DURUM '3' rentals are joined to tblfilo, so a plate
                // seen with two KM values counts twice. Kritik means KM is past SERVIS_KM;
                // Severeen means KM is within 1000 km below it. For example, with SERVIS_KM 50000,
                // KM 50100 is Kritik and KM 49500 is Severeen. Both need SERVIS_TARIH01 within 30
                // days of today, either side. A NULL SERVIS_KM becomes 999999. Kasko, Trafik and
                // Egzoz count dates that passed 1 to 30 days ago.
                string sql = $@"
                DECLARE @TODAY DATE = CAST(GETDATE() AS DATE);
                SELECT 
                    SUM(CASE WHEN r.KM > ISNULL(f.SERVIS_KM, 999999) AND ABS(DATEDIFF(day, f.SERVIS_TARIH01, @TODAY)) <= 30 THEN 1 ELSE 0 END) as Kritik,
                    SUM(CASE WHEN r.KM > (ISNULL(f.SERVIS_KM, 999999) - 1000) AND r.KM <= ISNULL(f.SERVIS_KM, 999999) AND ABS(DATEDIFF(day, f.SERVIS_TARIH01, @TODAY)) <= 30 THEN 1 ELSE 0 END) as Severeen,
                    SUM(CASE WHEN DATEDIFF(day, @TODAY, f.Kasko_Sigorta_Bit_Tarihi) < 0 AND DATEDIFF(day, @TODAY, f.Kasko_Sigorta_Bit_Tarihi) >= -30 THEN 1 ELSE 0 END) as Kasko,
                    SUM(CASE WHEN DATEDIFF(day, @TODAY, f.Trafik_Sigortasi_Bit_Tarihi) < 0 AND DATEDIFF(day, @TODAY, f.Trafik_Sigortasi_Bit_Tarihi) >= -30 THEN 1 ELSE 0 END) as Trafik,
                    SUM(CASE WHEN DATEDIFF(day, @TODAY, f.Egzoz_Muayene_Gecerlilik_Tarihi) < 0 AND DATEDIFF(day, @TODAY, f.Egzoz_Muayene_Gecerlilik_Tarihi) >= -30 THEN 1 ELSE 0 END) as Egzoz
                FROM (
                    SELECT DISTINCT [PLAKA], [KM] 
                    FROM [tblrenta] 
                    WHERE [DURUM] = '3' 
                    AND [SILINEN_KAYIT] != '1'
                    {subeFilter}
                ) as r
                INNER JOIN [tblfilo] as f ON r.PLAKA = f.PLAKA
                WHERE f.SILINEN_KAYIT != '1'";

                List<object> kritik = new();
                using (SqlConnection con = new(_Database.lisans_ConnectString()))
                using (SqlCommand cmd = new(sql, con))
                {
                    if (subedev != "0")
                    {
                        cmd.Parameters.AddWithValue("@subedev", subedev);
                    }
                    con.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // With no joined rows, each SUM is NULL because there is no ISNULL here.
                        // Convert.ToInt32 then throws on DBNull, and the catch returns all zeros.
                        if (dr.Read())
                        {
                            kritik.Add(new
                            {
                                KritikBakim = Convert.ToInt32(dr["Kritik"]),
                                SevereenBakim = Convert.ToInt32(dr["Severeen"]),
                                Kasko = Convert.ToInt32(dr["Kasko"]),
                                Trafik = Convert.ToInt32(dr["Trafik"]),
                                Egzoz = Convert.ToInt32(dr["Egzoz"])
                            });
                        }
                    }
                }
                // Success returns an array holding one object, while the catch returns a bare
                // object with the same fields.
                return Json(kritik);
            }
            catch (Exception ex)
            {
                Console.WriteLine("HATA: " + ex.Message);
                return Json(new { KritikBakim = 0, SevereenBakim = 0, Kasko = 0, Trafik = 0, Egzoz = 0 });
            }
        }

        [HttpGet]
        public IActionResult GetFinansalOzetData(bool tumSubeler = false)
        {
            string subedev = tumSubeler ? "0" : (User.FindFirst("SUBEDEV")?.Value ?? "0");
            List<Dictionary<string, string>> FinansData = _Database.FinansalOzetVerileriAlWithSube(subedev);
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(FinansData);
            return Content(json, "application/json");
        }

        #endregion
    }
}
