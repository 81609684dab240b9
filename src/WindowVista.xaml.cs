/*
 * Displays a pattern that arrives as a XAML string. The constructor parses the string into a
 * Canvas, gives it a transparent background, places it inside anillo, and then calls
 * Transformacion to scale, rotate and shift the whole group. If parsing fails, a message is shown
 * and the constructor returns before anything is added or transformed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Schema;
using System.Windows.Markup;
using System.Xml;

namespace Esquemas2
{    
    public partial class WindowVista : System.Windows.Window
    {
       
        int ancho, alto;
        double giro;
        

        double Giro
        {
            get { return giro; }
            // The angle is reduced modulo 360, so 450 becomes 90, while C# keeps the sign, so -90
            // stays -90.
            set { giro = value; giro %= 360; }
        }

        public WindowVista(int _ancho, int _alto, string sRocallas)
        {
            ancho = _ancho;
            alto = _alto;
            // This must be set before Transformacion reads it, and the value 90 also selects the
            // vertical mirror there.
            Giro = 90;
            InitializeComponent();
            //Esquemas
            Canvas can1 ;
            try
            {
                StringReader stringReader = new StringReader(sRocallas);
                XmlReader xmlReader = XmlReader.Create(stringReader);                
                can1 = (Canvas)XamlReader.Load(xmlReader);
            }
            catch (Exception e) { MessageBox.Show("No se ha podido leer"); Console.WriteLine("No se ha podido abrir el esquema. {0}.", e.Message); return; }
                      
            // An alpha of 0 makes the brush fully transparent whatever the RGB values are.
            SolidColorBrush S= new SolidColorBrush( new Color(){R=255,G=255,B=255,A=0});
            can1.Background=S;

            anillo.Children.Add(can1);

            Transformacion(); 
        }

        /// <summary>
        /// TransformGroup applies its children in order: it first scales to 20%, then rotates by
        /// Giro around the top-left origin, and then shifts by (-6, -22).
        /// </summary>
        private void Transformacion() {
            double zoomx = 0.2;
            anillo.RenderTransformOrigin = new Point(0, 0);
            ScaleTransform trans1 = new ScaleTransform();
            trans1.ScaleX = zoomx;
            // At 90 degrees the Y axis is mirrored before the rotation, so the pattern is flipped
            // as well as turned.
            if (Giro == 90) trans1.ScaleY = -zoomx; else trans1.ScaleY = zoomx;
            RotateTransform trans2 = new RotateTransform();
            trans2.Angle =Giro;
            TranslateTransform trans3= new TranslateTransform();
            trans3.X = -6;
            trans3.Y = -22;

            TransformGroup groupTransform = new TransformGroup();
            groupTransform.Children.Add(trans1);
            groupTransform.Children.Add(trans2);
            groupTransform.Children.Add(trans3);
            
            anillo.RenderTransform = groupTransform;
        }
     
    }
}
