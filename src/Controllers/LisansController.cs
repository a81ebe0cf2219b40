/*
 * Handles the license payment pages. Odeme loads the installment options from SanalPos for the
 * form. OdemePost charges a card, then reads the gateway's 3D transaction data and keeps its HTML
 * in session for the next step, replying with JSON. Both actions first call LisansAl() and build
 * the gateway from QueryLisans(). OdemePost also derives the order number from the highest
 * SP_SIP_NO in two tables.
 */
using System.Data;
using ValdeRel.Models;
using ValdeRel.Database;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ValdeRel.Utilities;
using ValdeRel.Services;

namespace ValdeRel.Controllers
{
    
    public partial class LisansController : Controller
    {


        public IActionResult OdemeHatirlatma()
        {
            

            return View();
        }

        public IActionResult Odeme()
        {
            LisansAl();

            SanalPos sanalpos = new SanalPos(QueryLisans());

            Dictionary<string, string> Taksitler = sanalpos.GetInstallmentCounts();

            ViewBag.Taksitler = Taksitler;

            return View();
        }

        [HttpPost]
        public IActionResult OdemePost(string cardnumber, string ccname, string ccexp, string cvc)
        {
            LisansAl();

            DbManager dbManager = new DbManager();

            SanalPos sanalpos = new SanalPos(QueryLisans());

            Security.EncryptDecrypt encryptDecrypt = new Security.EncryptDecrypt();

            string SpSipNo = "SP_SIP_NO";

            string SpSiparisNo = "";

            // UNION returns up to two maxima, or one if they are equal, since UNION removes
            // duplicates. The loop overwrites SpSiparisNo on each row, so the row read last
            // decides, and the query fixes no order. Each number is incremented, passed through
            // AddChars with ' ' and 19, then hashed by MD5Sifreleme. A NULL maximum makes the
            // (int) cast throw.
            string sql = $"SELECT MAX({SpSipNo}) as {SpSipNo} FROM SIRKETTAKIBI UNION SELECT MAX({SpSipNo}) as {SpSipNo} FROM Sanal_pos_hareket WHERE CONVERT(DATE, VADE) >= CONVERT(DATE, GETDATE())";

            dbManager.Select(sql);

            foreach (DataRow row in dbManager.Table.Rows)
            {
                int sonSipNo = (int)row[SpSipNo];
                SpSiparisNo = encryptDecrypt.MD5Sifreleme(MitatecService.AddChars((sonSipNo + 1).ToString(), ' ', 19));
            }

            // C_NAME is split on single spaces into name and surname. "A B C" gives "A" and "B"
            // and drops "C"; a one-word name leaves surname empty.
            string[] words = Query.C_NAME.Split(' ');

            string name = "";

            string surname = "";

            if (words.Length > 1)
            {
                name = words[0];
                surname = words[1];
            }
            else
            {
                name = words[0];
                surname = "";
            }

            // The currency code sent to the gateway is 2 for C_CALISMA "EURO", 3 for "ING" and 1
            // otherwise.
            int birim = 1;

            if (Query.C_CALISMA == "EURO") birim = 2;
            if (Query.C_CALISMA == "ING") birim = 3;

            // Commas in the amount become dots, so "1500,50" is sent as "1500.50".
            Task<string> processTask = sanalpos.SanalPosPayment(SpSiparisNo, name, surname, "0", "", cardnumber, ccexp, cvc, "0", "0", "Taksit", Query.O_01_TUTAR.Replace(",", "."), birim);

            // Blocks until the payment call completes, so the 3D data below is read only
            // afterwards.
            string processSanalPos = Task.Run(() => processTask).GetAwaiter().GetResult();

            bool result = true;

            string message = "";

            if (result)
            {
                Dictionary<string, string> transactionResult = new Dictionary<string, string>();
                // Code 1 reads the 3D data through the same SanalPos instance. The other codes
                // build a SanalPosServisYeni from the same license data.
                if (birim == 1) //    TL
                {
                    transactionResult = sanalpos.GetData(postUrl3D);
                }
                else
                {
                    SanalPosServisYeni sanalpos2 = new SanalPosServisYeni(QueryLisans());
                    transactionResult = sanalpos2.GetData(postUrl3D);
                }
                // An "Error" key makes the reply false, with the gateway's ErrorMessage. Otherwise
                // the 3DHtml value is kept in session under "3DTransaction".
                if (transactionResult.ContainsKey("Error"))
                {
                    result = false;
                    message = transactionResult["ErrorMessage"];
                }
                else
                {
                    string threeDSessionId = transactionResult["3DSessionId"];
                    string serverTransId = transactionResult["ServerTransId"];

                    // 3D HTML içeriğini Session['3DTransaction'] içine koyalım
                    HttpContext.Session.SetString("3DTransaction", transactionResult["3DHtml"]);
                }
            }

            return Json(new { result = result,  message = message });
        }

    }

}
