/*
 * A dialog that collects a grid type and a width and height for a new pattern. The radio-button
 * handler keeps sTipoCuadricula current. The accept button stores the parsed sizes and sets
 * DialogResult to true, so callers read the members once the dialog returns.
 */
using System.Windows;
using System.Windows.Controls;

namespace Esquemas2
{
    /// <summary>
    /// Lógica de interacción para WindowNuevo.xaml
    /// </summary>
    public partial class WindowNuevo : Window
    {
        short alto, ancho;

        public short Alto
        {
            get { return alto; }
            // The value is clamped after assignment, so 250 becomes 200 and 0 or a negative value
            // becomes 1.
            set { alto=value; if (alto > 200) alto = 200; if (alto < 1) alto = 1; }
        }

        public short Ancho
        {
            get { return ancho; }
            set { ancho = value; if (ancho > 200) ancho = 200; if (ancho < 1) ancho = 1; }
        }

        public string sTipoCuadricula;


        public WindowNuevo()
        {
            InitializeComponent();
            // This default stays until a radio-button event changes it.
            sTipoCuadricula = "Peyote"; //por defecto
        }

        private void SelectTipodeCuadricula(object sender, RoutedEventArgs e)
        {
            // The first checked button in this order wins, and if none is checked the previous
            // value is kept.
            if (Tipo_Cuadricula.IsChecked == true) sTipoCuadricula="Cuadrícula";
            else if (Tipo_Peyote.IsChecked == true)     sTipoCuadricula="Peyote";
            else if (Tipo_Peyote_Doble.IsChecked == true) sTipoCuadricula = "Peyote2";
            else if (Tipo_Peyote_Triple.IsChecked == true) sTipoCuadricula = "Peyote3";
            else if (Tipo_Malla.IsChecked == true)      sTipoCuadricula="Malla";
        }

        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            short valor;
            // Text that is not a number, or is outside the short range, falls back to 36, and the
            // Ancho setter then clamps, so "500" gives 200.
            if (!short.TryParse(textBoxAncho.Text, out valor))
                Ancho = 36;
            else
                Ancho = valor;
            // The height follows the same path with a fallback of 13.
            if (!short.TryParse(textBoxAlto.Text, out valor))
                Alto = 13;
            else
                Alto = valor;

            DialogResult = true;
        }

    }
}
