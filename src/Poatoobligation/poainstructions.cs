using BLL;
using DALPortfolio;
using Models;

namespace Poatoobligation
{
    public partial class poainstructions : BllDisposable
    {
    }
}
