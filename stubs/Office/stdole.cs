// Stand-in for the OLE automation type stdole.IPictureDisp, the picture type of command bar
// buttons. No member is used.
namespace stdole
{
    public interface IPictureDisp
    {
    }
}
