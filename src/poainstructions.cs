using BLL;

namespace Poatoobligation
{
    public partial class poainstructions : BllDisposable
    {
    }
}
