// Stand-in for the maker's wizard library (CallaBex.S50.WizardBase.UserControls): the base of each
// step, with its title and whether one of the host's buttons holds the focus, as it does while a
// field of the step validates on the way to that button.
using System.Windows.Forms;

namespace CallaBex.S50.WizardBase.UserControls
{
    public class WizardBaseUserControl : UserControl
    {
        public string _Titulo { get; set; } = "";

        protected bool _BotonCancelarFocused => Host?.btnCancelar.Focused == true;
        protected bool _BotonAnteriorFocused => Host?.btnAnterior.Focused == true;
        protected bool _BotonSiguienteFocused => Host?.btnSiguiente.Focused == true;

        private WizardBaseForm Host => FindForm() as WizardBaseForm;
    }
}
