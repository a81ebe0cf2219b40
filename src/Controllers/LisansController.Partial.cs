/*
 * Gives LisansController the virtual POS settings from configuration and loads the signed-in
 * firm's SIRKETTAKIBI row into Query, so other actions can read its three columns as strings.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.Extensions.Options;
using ValdeRel.Database;
using ValdeRel.Models;

namespace ValdeRel.Controllers
{
    public partial class LisansController
    {
        private readonly SanalPosConfig _sanalPosConfig;

        private SirketTakibiModel Query = new SirketTakibiModel();

        /// <summary>
        /// Reads PostUrl3D from the injected settings on each access; QueryLisans only returns that
        /// same object.
        /// </summary>
        private string postUrl3D => QueryLisans().PostUrl3D;

        public LisansController(IOptions<SanalPosConfig> sanalPosConfig)
        {
            _sanalPosConfig = sanalPosConfig.Value;
        }

        private SanalPosConfig QueryLisans()
        {
            return _sanalPosConfig;
        }

        // Giriş yapan firmanın SIRKETTAKIBI satırını okur
        private void LisansAl()
        {
            DbManager dbManager = new DbManager();
            // A user without the FirmaCARIKOD claim queries with an empty string, which matches
            // only rows whose CARIKOD is empty.
            dbManager.Select("SELECT C_NAME, C_CALISMA, O_01_TUTAR FROM SIRKETTAKIBI WHERE CARIKOD=@cariKod",
                new SqlParameter("@cariKod", User.FindFirst("FirmaCARIKOD")?.Value ?? ""));
            // With no matching row Query keeps its current values, empty strings unless filled
            // earlier; with several rows only the first is used.
            if (dbManager.SatirVarMi)
            {
                DataRow row = dbManager.Table.Rows[0];
                // ToString on a database NULL gives an empty string, so a NULL column also ends up
                // empty.
                Query.C_NAME = row["C_NAME"].ToString()!;
                Query.C_CALISMA = row["C_CALISMA"].ToString()!;
                Query.O_01_TUTAR = row["O_01_TUTAR"].ToString()!;
            }
        }
    }
}
