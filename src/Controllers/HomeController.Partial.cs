namespace ValdeRel.Controllers
{
    public partial class HomeController
    {
        private readonly Database.Database _Database = new Database.Database();

        // Sorgunun satırlarını metin olarak döndürür: her satır bir satırda, değerler virgülle
        private string BirSonrakiSatirAl(string sql)
        {
            return string.Join("\n", _Database.Satirlar(sql).Select(satir => string.Join(",", satir.Values)));
        }
    }
}
