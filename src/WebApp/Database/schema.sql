-- ValdeRel veritabanı şeması (SQL Server)

CREATE TABLE USERS (
    MAIL nvarchar(100) NOT NULL,
    SIFRE nvarchar(100) NOT NULL,
    DURUM nvarchar(10),
    K_ROL int,
    NUMARA nvarchar(20),
    NAME nvarchar(50),
    SURNAME nvarchar(50),
    KODU nvarchar(20),
    USERYETKI nvarchar(20),
    TAKIM nvarchar(50),
    RESIM nvarchar(200),
    tasarruf_kodu nvarchar(50)
);

CREATE TABLE YETKI_ROLLERI (
    K_ROL int NOT NULL,
    TableYetki nvarchar(10),
    UrunYetki nvarchar(10),
    YenilikYetki nvarchar(10),
    FinansYetki nvarchar(10),
    RentaYetki nvarchar(10),
    BakimYetki nvarchar(10),
    EkstraYetki nvarchar(10),
    KomisyonYetki nvarchar(10)
);

CREATE TABLE FIRMA (
    KODU nvarchar(20) NOT NULL,
    SQL_KEY nvarchar(100),
    FIRMA_KODU nvarchar(20),
    FIRMA_UNVAN nvarchar(200),
    db_ismi nvarchar(100)
);

CREATE TABLE tblrenta (
    PLAKA nvarchar(20),
    KM int,
    TARIH01 datetime,
    RENTA_BASLAMA_TARIHI datetime,
    BIT_TARIHI nvarchar(30),
    DURUM nvarchar(5),
    SILINEN_KAYIT nvarchar(1),
    SUBEDEV nvarchar(20),
    DONUSSUBEDEV nvarchar(20),
    FATURALANDI nvarchar(1),
    EFATURA nvarchar(5),
    CARIKOD nvarchar(20),
    ACIKLAMA2 nvarchar(200),
    SOZLESME nvarchar(50),
    SON_TUTAR decimal(18, 2),
    KAYNAK nvarchar(50)
);

CREATE TABLE tblfilo (
    PLAKA nvarchar(20) NOT NULL,
    KIRA_UCRETI decimal(18, 2),
    SERVIS_KM int,
    SERVIS_TARIH01 datetime,
    Kasko_Sigorta_Bit_Tarihi datetime,
    Trafik_Sigortasi_Bit_Tarihi datetime,
    Egzoz_Muayene_Gecerlilik_Tarihi datetime,
    SILINEN_KAYIT nvarchar(1)
);

CREATE TABLE vwareport5 (
    CARI_FIRMA_KODU nvarchar(20) NOT NULL,
    BAKIYE decimal(18, 2)
);

CREATE TABLE SIRKETTAKIBI (
    CARIKOD nvarchar(20) NOT NULL,
    SP_SIP_NO int,
    C_NAME nvarchar(100),
    C_CALISMA nvarchar(10),
    O_01_TUTAR decimal(18, 2)
);

CREATE TABLE Sanal_pos_hareket (
    SP_SIP_NO int,
    VADE datetime
);
