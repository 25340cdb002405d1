/*
 * Checks the Consts lookups: payment-form and transport tables that map ids to display names and
 * names back to ids, and the SQL built to call the import hook procedures.
 */
using static ZalleVia.Consts;

namespace GoNet.Tests;

public class ConstsTests
{
    [Fact]
    public void FormyPlatnosci()
    {
        Assert.Equal("Przelew", FieldValues.IDFORMYPLATNOSCI.NAME(FieldValues.IDFORMYPLATNOSCI.PRZELEW));
        // An id missing from the table gives an empty name rather than throwing.
        Assert.Equal("", FieldValues.IDFORMYPLATNOSCI.NAME(10));
        Assert.Equal(3, FieldValues.IDFORMYPLATNOSCI.GET("PRZELEW"));
        Assert.Equal(5, FieldValues.IDFORMYPLATNOSCI.GET("karta - inne"));
        Assert.Equal(9, FieldValues.IDFORMYPLATNOSCI.GET("płatne za pobraniem"));
        // Name lookup ignores case. An unknown name falls back to the default, but a blank one
        // gives 0 here and -1 for transport, not the default.
        Assert.Equal(1, FieldValues.IDFORMYPLATNOSCI.GET("xyz", 1));
        Assert.Equal(0, FieldValues.IDFORMYPLATNOSCI.GET(" ", 1));
    }

    [Fact]
    public void SposobyTransportu()
    {
        Assert.Equal("Odbiór własny", FieldValues.IDTRANSPORTU.NAME(FieldValues.IDTRANSPORTU.ODBIOR_WLASNY));
        Assert.Equal("", FieldValues.IDTRANSPORTU.NAME(FieldValues.IDTRANSPORTU.NONE));
        Assert.Equal(4, FieldValues.IDTRANSPORTU.GET("kurier - odbiorca"));
        Assert.Equal(3, FieldValues.IDTRANSPORTU.GET("Kurier", 3));
        Assert.Equal(-1, FieldValues.IDTRANSPORTU.GET("", 3));
        Assert.Equal("Nasz transport", FieldValues.IDTRANSPORTU.NAME(FieldValues.ZAMHEAD.IDTRANSPORTU.NASZ_TRANSPORT));
        Assert.Equal("Inny", FieldValues.IDTRANSPORTU.NAME(FieldValues.ZAMHEAD.IDTRANSPORTU.INNY));
    }

    [Fact]
    public void ProceduryImportu()
    {
        Assert.Equal("SELECT ORESULT, OMESSAGE FROM SP_ON_BEFORE_I_FAKHEAD(@AID)", BeforeAfterImport.BeforeImportSQL(BeforeAfterImport.C_ON_IMPORT_FAKHEAD));
        // The plain import kind adds no suffix, so the procedure is SP_ON_AFTER_I.
        Assert.Equal("SELECT ORESULT, OMESSAGE FROM SP_ON_AFTER_I(@AID)", BeforeAfterImport.AfterImportSQL(BeforeAfterImport.C_ON_IMPORT_IMPORT));
        Assert.Equal("SELECT ORESULT, OMESSAGE FROM SP_ON_AFTER_I_MAGDETAIL(@AID)", BeforeAfterImport.AfterImportSQL(BeforeAfterImport.C_ON_IMPORT_MAGDETAIL));
    }
}
