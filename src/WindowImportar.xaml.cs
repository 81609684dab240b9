/*
 * Lets the user pick an image file, previews it, fills the height and width boxes with its pixel
 * size, and records whether a "Cuadrícula" or "Peyote" grid is wanted. On accept, the width and
 * height text is parsed into Ancho and Alto, with defaults when unreadable. The dialog closes with
 * true only once an image path is held in urlImagen, after which the caller can read urlImagen,
 * Alto, Ancho and sTipoCuadricula.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using System.IO;

using Microsoft.Win32;


namespace Esquemas2 {
    /// <summary>
    /// Lógica de interacción para WindowImportar.xaml
    /// </summary>
    public partial class WindowImportar : Window{
        private short alto, ancho;
        public string urlImagen;
        public string sTipoCuadricula;

        public short Alto {
            get { return alto; }
            set { alto = value; }
        }
        public short Ancho {
            get { return ancho; }
            set { ancho = value; }
        }

        public WindowImportar() {
            InitializeComponent();
            sTipoCuadricula = "Peyote";
            urlImagen = "";
        }
        /// <summary>
        /// Starts from "Peyote" so that, with neither option checked, the grid type falls back to
        /// it.
        /// </summary>
        void SelectTipodeCuadricula(Object sender, RoutedEventArgs e) {
            sTipoCuadricula = "Peyote";
            if (Tipo_Cuadricula.IsChecked == true) sTipoCuadricula = "Cuadrícula";
            else if (Tipo_Peyote.IsChecked == true) sTipoCuadricula = "Peyote";
        }

        /// <summary>
        /// Returns false only for a bad extension or an undecodable image; cancelling the file
        /// dialog returns true and leaves earlier values as they were.
        /// </summary>
        private bool revisarArchivo(){
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Image Files(*.BMP;*.JPG;*.GIF;*.PNG)|*.BMP;*.JPG;*.GIF;*.PNG";
            if (ofd.ShowDialog() == true){
                string extension = System.IO.Path.GetExtension(ofd.FileName);
                // Lowercased so that ".PNG" and ".png" both match the cases below.
                extension = extension.ToLower();
                switch (extension){
                    case ".png":
                    case ".jpg":
                    case ".bmp":
                    case ".gif":
                        break;
                    default:
                        MessageBox.Show("Tipo de archivo no valido, use jpg, png, gif o bmp.");
                        return false;
                }
                textBoxArchivo.Text = System.IO.Path.GetFileName(ofd.FileName);
                urlImagen = ofd.FileName;

                BitmapImage imagenOriginal = new BitmapImage();
                imagenOriginal.BeginInit();
                imagenOriginal.UriSource = new Uri(ofd.FileName);
                // A damaged file or one that is not really an image is refused here, so the
                // import never gets a file it cannot decode.
                try{
                    imagenOriginal.EndInit();
                }
                catch (Exception){
                    MessageBox.Show("No se puede leer la imagen.");
                    urlImagen = "";
                    return false;
                }

                // These pixel sizes are what acceptButton_Click later parses into Alto and Ancho,
                // unless the user edits them.
                textBoxAlto.Text = imagenOriginal.PixelHeight.ToString();
                textBoxAncho.Text = imagenOriginal.PixelWidth.ToString();

                imagenImportar.Source = imagenOriginal;
            } 
            return true;
        }

        private void archivoButton_Click(object sender, RoutedEventArgs e){
            revisarArchivo();
        }
        private void cancelButton_Click(object sender, RoutedEventArgs e){
            this.DialogResult = false;
        }
        /// <summary>
        /// A failed TryParse leaves 0 in the field, so the property then writes the default: text
        /// "abc", or "40000" which is beyond short range, gives Ancho 36.
        /// </summary>
        private void acceptButton_Click(object sender, RoutedEventArgs e){
            if (Int16.TryParse(textBoxAncho.Text, out ancho) == false)
                Ancho = 36;
            if (Int16.TryParse(textBoxAlto.Text, out alto) == false)
                Alto = 13;
            // Returning without setting DialogResult keeps the window open.
            if (urlImagen == ""){
                MessageBox.Show("Debe Seleccionar un archivo de imagen");
                return;
            }
            this.DialogResult = true;
        }

    }
}
