/*
 * Runs the main window of a bead-pattern editor: a palette of 180 colour swatches and a grid of
 * bead cells built by Nuevo_Esquema, which every way of starting a pattern (blank, loaded .esq
 * file, imported picture) funnels into. Clicks and drags on bead cells paint, erase or pick a
 * colour depending on the borrar and pipeta flags, whose setters redraw the selection indicator.
 * m_ancho, m_alto and Tipo describe the current grid and are shared by saving, sizing, preview and
 * export. Zoom and rotation are applied only as a render transform on rocallas, while
 * SetTamanoScrollRocalla keeps its Width and Height in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Diagnostics;

namespace Esquemas2
{
	/// <summary>
	/// Interaction logic for Window1.xaml
	/// </summary>
	public partial class Window1 : Window
	{
        //Variables
        private const Int16 CODPROG = 7894;
        /// <summary>
        /// CODPROG and VERSION are the first two Int16 values of every saved file; Load_Esquema
        /// refuses a file unless both match exactly.
        /// </summary>
        private const Int16 VERSION = 1;
        private Color m_colorSeleccionado;
        /// <summary>
        /// Holds 0 or 90 in practice: the constructor sets 0 and Girar_Esquema toggles between the
        /// two.
        /// </summary>
        private double m_giro;
        private double m_lupa;
        private string m_tipo;
        /// <summary>
        /// Bead counts of the current pattern, not counting the extra ruler row and column at index
        /// 0; set by Nuevo_Esquema and written as the pattern size by Save_Esquema.
        /// </summary>
        private Int16 m_ancho;
        private Int16 m_alto;
        private bool m_borrar;
        private bool m_pipeta;
        private string m_archivo;

        //Propiedades
        private bool pipeta
        {
            get
            {
                return m_pipeta;
            }
            set
            {
                m_pipeta = value;
                // Each setter of the mode flags and of the colour redraws the indicator, so the
                // toolbar state never needs refreshing separately.
                ImagenSeleccionada();
            }
        }
        private bool borrar
        {
            get
            {
                return m_borrar;
            }
            set
            {
                m_borrar = value;
                ImagenSeleccionada();
            }
        }
        private Color ColorSeleccionado
        {
            get
            {
                return m_colorSeleccionado;
            }
            set
            {
                m_colorSeleccionado = value;
                ImagenSeleccionada();
            }
        }
        /// <summary>
        /// The indicator has three layers: the colour swatch with its bead image for painting, and
        /// the picker image for picking; erasing hides all three. Picker wins if both flags were
        /// set, though the handlers that turn one on turn the other off.
        /// </summary>
        private void ImagenSeleccionada()
        {
            // The swatch fill is updated even when it is then hidden, so it is already right when
            // painting mode returns.
            this.rectanguloSeleccionado.Fill = new SolidColorBrush(m_colorSeleccionado);
            this.rectanguloSeleccionado.Visibility = System.Windows.Visibility.Visible;
            if (pipeta)
            {
                this.imagenPipetaSeleccionado.Visibility = System.Windows.Visibility.Visible;
                this.rectanguloSeleccionado.Visibility = System.Windows.Visibility.Collapsed;
                this.imagenSeleccionado.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (borrar)
            {
                this.rectanguloSeleccionado.Visibility = System.Windows.Visibility.Collapsed;
                this.imagenSeleccionado.Visibility = System.Windows.Visibility.Collapsed;
                this.imagenPipetaSeleccionado.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.rectanguloSeleccionado.Visibility = System.Windows.Visibility.Visible;
                this.imagenSeleccionado.Visibility = System.Windows.Visibility.Visible;
                this.imagenPipetaSeleccionado.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Builds the colour channel by channel and assigns it through the property so the
        /// indicator is redrawn.
        /// </summary>
        private void SetColorSeleccionado(byte r, byte g, byte b, byte a)
        {
            Color color = new Color();
            color.R = r;
            color.G = g;
            color.B = b;
            color.A = a;
            ColorSeleccionado = color;
        }

        /// <summary>
        /// Setting the path also retitles the window with only the file name part of it.
        /// </summary>
        private string Archivo
        {
            get
            {
                return m_archivo;
            }
            set
            {
                m_archivo = value;
                this.Title = string.Format("Esquemas y Patrones - {0}", System.IO.Path.GetFileName(m_archivo));
            }
        }
        /// <summary>
        /// Zoom factor is clamped to 0.2–3; with the 0.2 steps of the zoom buttons that is 14 steps
        /// from smallest to largest.
        /// </summary>
        private double Lupa
        {
            get
            {
                return m_lupa;
            }
            set
            {
                m_lupa = value;
                if (m_lupa < 0.2) { m_lupa = 0.2; }
                if (m_lupa > 3) { m_lupa = 3; }
            }
        }
        private double Giro
        {
            get
            {
                return m_giro;
            }
            set
            {
                // The remainder keeps the angle below 360; for example 450 becomes 90.
                m_giro = value % 360;
            }
        }
        /// <summary>
        /// The getter returns the five known layout names unchanged and "Peyote" for anything else,
        /// including the null before the first assignment; the setter stores the same
        /// normalisation, so unknown names from dialogs or files become Peyote.
        /// </summary>
        private string Tipo
        {
            get
            {
                switch (m_tipo)
                {
                    case "Cuadrícula":
                        return m_tipo;
                    case "Peyote":
                        return m_tipo;
                    case "Peyote2":
                        return m_tipo;
                    case "Peyote3":
                        return m_tipo;
                    case "Malla":
                        return m_tipo;

                    default:
                        return "Peyote";
                }
            }
            set
            {
                m_tipo = value;
                switch (value)
                {
                    case "Cuadrícula":
                        break;
                    case "Peyote":
                        break;
                    case "Peyote2":
                        break;
                    case "Peyote3":
                        break;
                    case "Malla":
                        break;

                    default:
                        m_tipo = "Peyote";
                        break;
                }
            }
        }
        /// <summary>
        /// Numeric layout code as stored in .esq files: 0 Cuadrícula, 1 Peyote, 2 Peyote2, 3
        /// Peyote3, 4 Malla. Any other code read back becomes Peyote.
        /// </summary>
        private Int16 iTipo
        {
            get
            {
                switch (Tipo)
                {
                    case "Cuadrícula":
                        return 0;
                    case "Peyote":
                        return 1;
                    case "Peyote2":
                        return 2;
                    case "Peyote3":
                        return 3;
                    case "Malla":
                        return 4;
                }
                return 1;
            }
            set
            {
                switch (value)
                {
                    case 0:
                        Tipo = "Cuadrícula";
                        break;
                    case 1:
                        Tipo = "Peyote";
                        break;
                    case 2:
                        Tipo = "Peyote2";
                        break;
                    case 3:
                        Tipo = "Peyote3";
                        break;
                    case 4:
                        Tipo = "Malla";
                        break;
                    default:
                        Tipo = "Peyote";
                        break;
                }
            }
        }

        public Window1()
		{
            //Iniciando
            this.InitializeComponent();
            // The file to open at start-up arrives through the application's Properties under
            // "archivo"; an empty string means start with a new pattern.
            Archivo = Application.Current.Properties["archivo"].ToString();
			Giro = 0;
            Lupa = 1;
            borrar = false;
            pipeta = false;
            // The starting colour matches the bead colour Nuevo_Esquema uses for a blank pattern.
            SetColorSeleccionado(200, 100, 200, 255);

            //Inicio de transformaciones
            int i,j;
            Grid[,] grid = new Grid[20, 20];
            Image[,] image = new Image[20, 20];
            Rectangle[,] rectangle = new Rectangle[20, 20];
            Color colorPro = new Color();
            colorPro.R = 200;
            colorPro.G = 100;
            colorPro.B = 200;
            colorPro.A = 255;
            SolidColorBrush brush = new SolidColorBrush(colorPro);
            int icolors = 0;
            // Each swatch colour comes from counting icolors in base 6: the lowest digit picks
            // red, the next green, the next blue, each indexing tonos. Example: swatch 8 gives R =
            // tonos[2] = 102, G = tonos[1] = 51, B = tonos[0] = 0. Only 180 of the 216
            // combinations are reached (9 columns × 20 rows), so blue never exceeds 204.
            byte[] tonos = new byte[] { 0, 51, 102, 153, 204, 255 };
            for (j = 0; j < 20; j++)
                for (i = 0; i < 9; i++)
                {
                    colorPro.R = tonos[icolors % 6];
                    colorPro.G = tonos[(icolors / 6) % 6];
                    colorPro.B = tonos[(icolors / 36) % 6];
                    colorPro.A = 255;
                    icolors++;
                    brush = new SolidColorBrush(colorPro);
                    grid[i, j] = new Grid();
                    grid[i, j].Background = Brushes.White;
                    // Each 20 × 20 swatch sits on a 22-unit pitch, leaving a 2-unit gap, offset 10
                    // from the left; the left and top margins give its position.
                    grid[i, j].Margin = new System.Windows.Thickness(10 + 22 * i, 22 * j, 10, 10);
                    grid[i, j].Width = 20;
                    grid[i, j].Height = 20;

                    image[i, j] = new Image();
                    // The rectangle is added before the image so child 0 is the colour, which the
                    // swatch click handler reads.
                    image[i, j].Source = ((System.Windows.Controls.Image)this.Resources["imagenrocalla"]).Source;
                    
                    // Swatches use their own handler, which only selects a colour, so the palette
                    // itself can't be painted.
                    grid[i, j].MouseLeftButtonDown += new MouseButtonEventHandler(Window1_MouseLeftButtonDown_Herramientas);
                    rectangle[i, j] = new Rectangle();
                    rectangle[i, j].Width = 18;
                    rectangle[i, j].Height = 18;
                    rectangle[i, j].Stroke = Brushes.Black;
                    rectangle[i, j].Fill = brush;

                    grid[i, j].Children.Add(rectangle[i, j]);
                    grid[i, j].Children.Add(image[i, j]);
                    herramientas.Children.Add(grid[i, j]);
                }
            //Carga de archivo
            int ancho = 36 ;
            int alto = 13;
            // A blank start or a failed load both fall back to a 36 × 13 Peyote pattern, so the
            // window always opens with a grid.
            if (Archivo == "")
            {
                Nuevo_Esquema(ancho, alto, "Peyote");
            }
            else
            {
                if (!Load_Esquema())
                {
                    Nuevo_Esquema(ancho, alto, "Peyote");
                }
            }
        }

        /// <summary>
        /// Grid children are [0] the colour rectangle and [1] the bead image, in the order
        /// Nuevo_Esquema adds them. Erasing fills with a default Color whose channels are all zero,
        /// so its alpha is 0; Save_Esquema writes that and Nuevo_Esquema later shows such beads
        /// with the transparent dot.
        /// </summary>
        private void Window1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!pipeta)
            {
                SolidColorBrush brush = new SolidColorBrush(borrar ? new Color() : this.ColorSeleccionado);
                ((Rectangle)((Grid)sender).Children[0]).Fill = brush;
                if (borrar)
                {
                    (((Image)((Grid)sender).Children[1])).Source = ((System.Windows.Controls.Image)this.Resources["imagenPuntoTransparente"]).Source;
                    ((Rectangle)((Grid)sender).Children[0]).Opacity = 0;
                }
                else
                {
                    (((Image)((Grid)sender).Children[1])).Source = ((System.Windows.Controls.Image)this.Resources["imagenrocalla"]).Source;
                    ((Rectangle)((Grid)sender).Children[0]).Opacity = 100;
                }
            }
            else
            {
                // The picker works for one click: after copying the clicked bead's colour it
                // returns to painting with that colour.
                pipeta = false;
                this.ColorSeleccionado = ((SolidColorBrush)((Rectangle)((Grid)sender).Children[0]).Fill).Color;
            }
        }
        private void Window1_MouseLeftButtonDown_Herramientas(object sender, MouseButtonEventArgs e)
        {
            // Choosing a swatch also leaves eraser and picker modes, so the next bead click
            // paints.
            this.ColorSeleccionado = ((SolidColorBrush)((Rectangle)((Grid)sender).Children[0]).Fill).Color;
            borrar = false;
            pipeta = false;
        }
        private void Window1_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !pipeta)
            {
                // MouseEnter with the button held is what lets a drag paint or erase a run of
                // beads. While the picker is chosen a drag does neither.
                SolidColorBrush brush = new SolidColorBrush(borrar ? new Color() : this.m_colorSeleccionado);
                ((Rectangle)((Grid)sender).Children[0]).Fill = brush;
                if (borrar)
                {
                    (((Image)((Grid)sender).Children[1])).Source = ((System.Windows.Controls.Image)this.Resources["imagenPuntoTransparente"]).Source;
                    ((Rectangle)((Grid)sender).Children[0]).Opacity = 0;
                }
                else
                {
                    (((Image)((Grid)sender).Children[1])).Source = ((System.Windows.Controls.Image)this.Resources["imagenrocalla"]).Source;
                    ((Rectangle)((Grid)sender).Children[0]).Opacity = 100;
                }
            }
        }


        /// <summary>
        /// Blank pattern with every bead in colour (200, 100, 200, 255), the same as the initial
        /// selection.
        /// </summary>
        private void Nuevo_Esquema(int ancho, int alto, string tipo)
        {
            Color color = new Color();
            color.R = 200;
            color.G = 100;
            color.B = 200;
            color.A = 255;
            Nuevo_Esquema(ancho, alto, tipo, color);
        }
        /// <summary>
        /// Expands one colour into ancho × alto entries, the row-major array the full overload
        /// consumes.
        /// </summary>
        private void Nuevo_Esquema(int ancho, int alto, string tipo, Color colorRocalla)
        {
            Color[] coloresRocallas = new Color[ancho * alto];
            for (int i = 0; i < ancho * alto; i++)
            {
                coloresRocallas[i] = colorRocalla;
            }
            Nuevo_Esquema(ancho,alto,tipo, coloresRocallas);
        }

        /// <summary>
        /// Rebuilds the whole bead grid from scratch. The colour array is consumed row by row, left
        /// to right, one entry per bead cell, so it needs at least ancho × alto entries after
        /// clamping; entries beyond that count are not read. Sizes are clamped to 200 wide and 100
        /// high.
        /// </summary>
        private void Nuevo_Esquema(int ancho, int alto, string tipo, Color[] coloresRocallas)
        {
            if (alto > 100) { alto = 100; }
            if (ancho > 200) { ancho = 200; }
            // m_alto and m_ancho keep the bead counts; the local counts then grow by one to make
            // room for the ruler row and column at index 0.
            m_alto = (Int16)alto;
            m_ancho = (Int16)ancho;
            pipeta = false;
            borrar = false;
            Tipo = tipo;
            alto++;
            ancho++;
            // rocallas is detached from centro2 while it is refilled and re-added at the end,
            // after SetTamanoScrollRocalla has sized it.
            centro2.Children.Remove(this.rocallas);
            centro2.Children.Clear();
            this.rocallas.Children.Clear();
            SolidColorBrush bordes = new SolidColorBrush(new Color() { R = 10, G = 10, B = 10, A = 255 });

            Grid[,] grid = new Grid[ancho, alto];
            Image[,] image = new Image[ancho, alto];
            Rectangle[,] rectangles = new Rectangle[ancho, alto];


            int index = 0;
            for (int j = 0; j < alto; j++)
            {
                for (int i = 0; i < ancho; i++)
                {
                    grid[i, j] = new Grid();
                    rectangles[i, j] = new Rectangle();
                    image[i, j] = new Image();

                    grid[i, j].Background = Brushes.White;


                    // Row 0 and column 0 form the ruler: they get no mouse handlers and a
                    // transparent fill, so they can't be painted, and Save_Esquema skips them.
                    // Every 10th cell gets the 10 mark, otherwise every 5th the 5 mark; 10 is
                    // tested first because multiples of 10 are also multiples of 5. Malla grids
                    // get no marks.
                    if (i == 0 || j == 0)
                    {
                        image[i, j].Source = ((System.Windows.Controls.Image)this.Resources["imagenPuntoTransparente"]).Source;
                        grid[i, j].Margin = new System.Windows.Thickness(10 + 22 * i, 22 * j, 10, 10);
                        grid[i, j].Width = 20;
                        grid[i, j].Height = 20;
                        rectangles[i, j].Fill = Brushes.Transparent;
                        if (Tipo != "Malla")
                        {
                            if (i == 0 && j > 0 && j % 10 == 0)
                            {
                                image[i, j].Source = ((System.Windows.Controls.Image)this.Resources["imagenMarca10"]).Source;
                            }
                            else if (j == 0 && i > 0 && i % 10 == 0)
                            {
                                image[i, j].Source = ((System.Windows.Controls.Image)this.Resources["imagenMarca10"]).Source;
                            }
                            else if (i == 0 && j > 0 && j % 5 == 0)
                            {
                                image[i, j].Source = ((System.Windows.Controls.Image)this.Resources["imagenMarca5"]).Source;
                            }
                            else if (j == 0 && i > 0 && i % 5 == 0)
                            {
                                image[i, j].Source = ((System.Windows.Controls.Image)this.Resources["imagenMarca5"]).Source;
                            }
                        }
                    }
                    else
                    {
                        // Cuadrícula aligns all rows. Peyote shifts odd rows right by 11, half the
                        // 22 pitch (row 1: (1+1)%2 = 0 < 1, shifted). Peyote2 shifts rows in
                        // pairs, 3–4, 7–8 and so on, by (j+1)%4 < 2. Peyote3 shifts rows in
                        // threes, 4–6, 10–12 and so on, by (j+2)%6 < 3. The default case repeats
                        // the Peyote offset for an unknown name.
                        switch (tipo)
                        {
                            case "Cuadrícula":
                                grid[i, j].Margin = new System.Windows.Thickness(10 + 22 * i, 22 * j, 10, 10);
                                break;
                            case "Peyote":
                                grid[i, j].Margin = (((j + 1) % 2) < 1) ? new System.Windows.Thickness((10 + 11 + 22 * i), 22 * j, 10, 10) : new System.Windows.Thickness((10 + 22 * i), 22 * j, 10, 10);
                                break;
                            case "Peyote2":
                                grid[i, j].Margin = (((j + 1) % 4) < 2) ? new System.Windows.Thickness((10 + 11 + 22 * i), 22 * j, 10, 10) : new System.Windows.Thickness((10 + 22 * i), 22 * j, 10, 10);
                                break;
                            case "Peyote3":
                                grid[i, j].Margin = (((j + 2) % 6) < 3) ? new System.Windows.Thickness((10 + 11 + 22 * i), 22 * j, 10, 10) : new System.Windows.Thickness((10 + 22 * i), 22 * j, 10, 10);
                                break;
                            // Malla columns sit 44 apart, and each odd-row cell is rotated 90°
                            // about its top-left corner, the default render origin, which swings
                            // it into the space left of its margin. Example: row 1, column 1 has
                            // left margin 54 and after rotation spans 34–54, while row 2's cells
                            // span 54–74 and 98–118, so odd-row cells sit in the gaps between
                            // even-row ones.
                            case "Malla":
                                grid[i, j].Margin = new System.Windows.Thickness((10 + 22 * (i * 2)), 22 * j, 10, 10);
                                if (j % 2 == 1)
                                {
                                    RotateTransform rt = new RotateTransform();
                                    rt.Angle = 90;
                                    grid[i, j].RenderTransform = rt;
                                }
                                break;
                            default:
                                grid[i, j].Margin = new System.Windows.Thickness((10 + 22 * i + (((j + 1) % 2) < 1 ? 11 : 0)), 22 * j, 10, 10);
                                break;

                        }

                        grid[i, j].Width = 20;
                        grid[i, j].Height = 20;

                        // Alpha 0 marks an erased bead: it shows the transparent dot instead of
                        // the bead image, so erased beads stay invisible after a reload. The
                        // rectangle still receives the colour.
                        if (coloresRocallas[index].A == 0)
                        {
                            image[i, j].Source = ((System.Windows.Controls.Image)this.Resources["imagenPuntoTransparente"]).Source;
                        }
                        else
                        {
                            image[i, j].Source = ((System.Windows.Controls.Image)this.Resources["imagenrocalla"]).Source;
                        }

                        // Only bead cells get the paint handlers: MouseLeftButtonDown for clicks
                        // and MouseEnter for drags.
                        grid[i, j].MouseLeftButtonDown += new MouseButtonEventHandler(Window1_MouseLeftButtonDown);
                        grid[i, j].MouseEnter += new MouseEventHandler(Window1_MouseEnter);
                        rectangles[i, j].Width = 18;
                        rectangles[i, j].Height = 18;

                        
                        rectangles[i, j].Fill = new SolidColorBrush(coloresRocallas[index]);
                        // index advances only on bead cells, so ruler cells consume no colour
                        // entries.
                        index++;

                    }

                    grid[i, j].Children.Add(rectangles[i, j]);
                    grid[i, j].Children.Add(image[i, j]);
                    this.rocallas.Children.Add(grid[i, j]);
                }
            }
            // Sizing reads m_ancho, m_alto and Tipo, so it must run after they are set above.
            SetTamanoScrollRocalla();
            centro2.Children.Add(this.rocallas);
        }
        /// <summary>
        /// WindowNuevo supplies size and layout; cancelling leaves the current pattern. Clearing
        /// Archivo resets the title, and the next save proposes an empty file name.
        /// </summary>
        private void Nuevo_Esquema(object sender, MouseButtonEventArgs e)
        {
            pipeta = false;
            borrar = false;
            WindowNuevo windowNuevo = new WindowNuevo();
            if ((bool)windowNuevo.ShowDialog())
            {
                Int16 alto = windowNuevo.Alto;
                Int16 ancho = windowNuevo.Ancho;
                string sTipoCuadricula = windowNuevo.sTipoCuadricula;
                Archivo = "";
                Nuevo_Esquema(ancho,alto,sTipoCuadricula);
            }
        }
        /// <summary>
        /// File format, each Int16 little-endian: CODPROG, VERSION, layout code, width, height;
        /// then five bytes per bead: R, G, B, A and a zero byte that Load_Esquema reads and
        /// discards. For 36 × 13 beads the file is 10 + 468 × 5 = 2350 bytes.
        /// </summary>
        private void Save_Esquema(object sender, MouseButtonEventArgs e)
        {
            pipeta = false;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The dialog starts at the current path, so re-saving proposes the same file.
            saveFileDialog.FileName = this.Archivo;
            saveFileDialog.DefaultExt = "esq";
            saveFileDialog.AddExtension = true;
            saveFileDialog.Filter = "esq files (*.esq)|*.esq";

            if ((bool)saveFileDialog.ShowDialog())
            {
                // Archivo and the title switch to the chosen path before writing, and keep it even
                // when opening the file fails.
                Archivo = saveFileDialog.FileName;
                System.IO.FileStream filestream;
                // A locked or read-only file is refused with a message instead of closing the
                // program with the pattern unsaved.
                try
                {
                    filestream = new System.IO.FileStream(Archivo, System.IO.FileMode.Create);
                }
                catch (Exception)
                {
                    MessageBox.Show("No se puede escribir el archivo.");
                    return;
                }
                System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(filestream);
                Color color;
                binaryWriter.Write(CODPROG);
                binaryWriter.Write(VERSION);
                binaryWriter.Write(iTipo);
                binaryWriter.Write(m_ancho);
                binaryWriter.Write(m_alto);
                int icont = 0;
                byte index = 0;
                // Children are in Nuevo_Esquema's creation order, row by row with m_ancho + 1
                // cells per row. The test skips the whole ruler row (icont ≤ m_ancho) and each
                // row's first cell (icont a multiple of m_ancho + 1). Example with m_ancho = 36:
                // cells 0–36 are row 0, cell 37 is row 1's ruler cell, cell 38 is the first bead
                // written.
                foreach (Grid grid in rocallas.Children)
                {
                    if (icont > m_ancho && icont % (m_ancho + 1) != 0)
                    {
                        // Bead rectangles get their fills as SolidColorBrush from Nuevo_Esquema
                        // and from both paint handlers, which is what this cast expects.
                        color = ((SolidColorBrush)((Rectangle)grid.Children[0]).Fill).Color;
                        binaryWriter.Write(color.R);
                        binaryWriter.Write(color.G);
                        binaryWriter.Write(color.B);
                        binaryWriter.Write(color.A);
                        binaryWriter.Write(index);
                    }
                    icont++;
                }
                binaryWriter.Close();
                filestream.Close();
            }
        }
        /// <summary>
        /// Reads the file named by Archivo and, on success, rebuilds the grid from it and returns
        /// true; on any refusal it shows a message, clears Archivo and returns false, letting the
        /// constructor fall back to a blank pattern.
        /// </summary>
        private bool Load_Esquema()
        {
            System.IO.FileStream filestream = null;
            Int16 tipo, ancho, alto;
            Color[] rgbaRocallas;
            // A missing, locked or truncated file is refused like a foreign one. The layout and
            // size are read into locals and taken only once every bead is read, so a refused
            // file leaves the pattern on screen as it was.
            try
            {
                filestream = new System.IO.FileStream(Archivo, System.IO.FileMode.Open,System.IO.FileAccess.Read);
                System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(filestream);
                Int16 codprog = binaryReader.ReadInt16();
                Int16 version = binaryReader.ReadInt16();

                // The program code is checked before the version, so foreign files get the type
                // message rather than the version one.
                if (CODPROG != codprog)
                {
                    binaryReader.Close();
                    filestream.Close();
                    MessageBox.Show("El archivo no es del tipo esq.");
                    Archivo = "";
                    return false;
                }
                if (VERSION != version)
                {
                    binaryReader.Close();
                    filestream.Close();
                    MessageBox.Show("La versión actual es anticuada para leer este documento.");
                    Archivo = "";
                    return false;
                }
                tipo = binaryReader.ReadInt16();
                ancho = binaryReader.ReadInt16();
                alto = binaryReader.ReadInt16();
                // The file holds ancho × alto bead records in row-major order, the same order
                // Save_Esquema writes them and Nuevo_Esquema consumes them, so the counts must agree
                // or the colours shift.
                rgbaRocallas = new Color[ancho * alto];
                for (Int16 index = 0; index < alto * ancho; index++)
                {
                    rgbaRocallas[index].R = binaryReader.ReadByte();
                    rgbaRocallas[index].G = binaryReader.ReadByte();
                    rgbaRocallas[index].B = binaryReader.ReadByte();
                    rgbaRocallas[index].A = binaryReader.ReadByte();

                    // The fifth byte of each record is skipped; only colour and alpha are used.
                    binaryReader.ReadByte();
                }
                binaryReader.Close();
                filestream.Close();
            }
            catch (Exception)
            {
                if (filestream != null) filestream.Close();
                MessageBox.Show("No se puede leer el archivo.");
                Archivo = "";
                return false;
            }
            // iTipo turns the stored code back into a name, unknown codes becoming Peyote, and
            // Nuevo_Esquema rebuilds with the stored colours; its 200 × 100 clamp applies to
            // loaded files too.
            iTipo = tipo;
            Nuevo_Esquema(ancho, alto, Tipo, rgbaRocallas);
            return true;
        }
        /// <summary>
        /// Loading is only attempted after a file is chosen; cancelling changes nothing.
        /// Load_Esquema clears Archivo itself if reading fails.
        /// </summary>
        private void Load_Esquema(object sender, MouseButtonEventArgs e)
        {
            pipeta = false;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = "";
            openFileDialog.DefaultExt = "esq";
            openFileDialog.AddExtension = true;
            openFileDialog.Filter = "esq files (*.esq)|*.esq";
            if ((bool)openFileDialog.ShowDialog())
            {
                Archivo = openFileDialog.FileName;
                Load_Esquema();
            }
        }

        /// <summary>
        /// Rotation toggles between 0 and 90 degrees. Width and Height are swapped so the layout
        /// size matches the rotated pattern before the transform is applied.
        /// </summary>
        private void Girar_Esquema(object sender, MouseButtonEventArgs e)
        {
            pipeta = false;
            if (Giro == 90)
            {
                Giro = 0;
            }
            else
            {
                Giro = 90;
            }
            double swap = rocallas.Width;
            rocallas.Width = rocallas.Height;
            rocallas.Height = swap;
            Transformacion_Esquema();
        }
        private void Transformacion_Esquema()
        {
            pipeta = false;
            rocallas.RenderTransformOrigin = new System.Windows.Point(0,0);
            ScaleTransform scaleTransform = new ScaleTransform();
            scaleTransform.ScaleX = Lupa;
            // Mirroring Y before rotating makes the view a transpose rather than a plain turn:
            // with Lupa 1 the point (100, 40) scales to (100, -40) and the 90° rotation maps it to
            // (40, 100). Rows become columns and the result stays at positive coordinates from the
            // 0,0 origin, so the translation can stay at zero.
            if (Giro == 90) { scaleTransform.ScaleY = -Lupa; } else { scaleTransform.ScaleY = Lupa; }
            RotateTransform rotateTransform = new RotateTransform();
            rotateTransform.Angle = Giro;
            TranslateTransform translateTransform = new TranslateTransform();
            translateTransform.X = 0;
            translateTransform.Y = 0;
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(scaleTransform);
            transformGroup.Children.Add(rotateTransform);
            transformGroup.Children.Add(translateTransform);
            // The new group replaces any earlier transform, since each is built from Lupa and Giro
            // alone.
            rocallas.RenderTransform = transformGroup;
        }
        /// <summary>
        /// Zoom moves in 0.2 steps within the clamp; both zoom buttons resize first, then reapply
        /// the transform.
        /// </summary>
        private void Lupa_Mas_Esquema(object sender, MouseButtonEventArgs e)
        {
            pipeta = false;
            Lupa += 0.2;
            SetTamanoScrollRocalla();
            Transformacion_Esquema();
        }
        private void Lupa_Menos_Esquema(object sender, MouseButtonEventArgs e)
        {
            pipeta = false;
            Lupa -= 0.2;
            SetTamanoScrollRocalla();
            Transformacion_Esquema();
        }
        /// <summary>
        /// Size is bead count × 22 plus 43 (the 11 half-row offset, the 10 left margin and a 22
        /// ruler cell), times Lupa; Malla doubles the column count for its 44-unit spacing.
        /// Example: 36 × 13 Peyote at Lupa 1 is 835 wide and 329 high. When rotated the two
        /// formulas swap.
        /// </summary>
        private void SetTamanoScrollRocalla()
        {
            if (Giro == 90)
            {
                rocallas.Height = ((m_ancho * 22 * ((Tipo == "Malla")?2: 1)) + 11 + 10 + 22) * Lupa;
                rocallas.Width = ((m_alto * 22) + 11 + 10 + 22) * Lupa;
            }
            else
            {
                rocallas.Height = ((m_alto * 22) + 11 + 10 + 22) * Lupa;
                rocallas.Width = ((m_ancho * 22 * ((Tipo == "Malla")?2: 1)) + 11 + 10 + 22) * Lupa;
            }
        }
        private void Imprimir_Esquema(object sender, MouseButtonEventArgs e)
        {
            pipeta = false;
            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
            if ((bool)printDialog.ShowDialog())
            {
                printDialog.PrintVisual(rocallas, "Impresion");
            }
        }

        private void Lapiz_Esquema(object sender, MouseButtonEventArgs e)
        {
            borrar = false;
            pipeta = false;
        }
        /// <summary>
        /// The picker is turned off as well, so the indicator shows erasing.
        /// </summary>
        private void Borrar_Esquema(object sender, MouseButtonEventArgs e)
        {
            borrar = true;
            pipeta = false;
        }
        /// <summary>
        /// The grid is serialised to a XAML string and handed to WindowVista with the bead counts;
        /// the wait cursors stay while the modal preview is open and are reset after it closes.
        /// </summary>
        private void Vista_Esquema(object sender, MouseButtonEventArgs e)
        {
            pipeta = false;
            micanvas.Cursor = System.Windows.Input.Cursors.Wait;
            toolBar1.Cursor = System.Windows.Input.Cursors.Wait;
            string sRocallas = System.Windows.Markup.XamlWriter.Save(rocallas);
            WindowVista windowVista = new WindowVista(m_ancho, m_alto, sRocallas);
            windowVista.ShowDialog();
            micanvas.Cursor = System.Windows.Input.Cursors.Arrow;
            toolBar1.Cursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Picker mode lasts for a single bead click, after which Window1_MouseLeftButtonDown turns
        /// it off.
        /// </summary>
        private void Pipeta_Esquema(object sender, MouseButtonEventArgs e)
        {
            pipeta = true;
            borrar = false;
        }

        /// <summary>
        /// Opens a web page through the shell's default handler; any failure to start it is
        /// ignored.
        /// </summary>
        private void Abalorios_es(object sender, MouseButtonEventArgs e)
        {
            Process p = new Process();
            try
            {
                p.StartInfo.FileName = "http://www.tienda.example";
                p.StartInfo.Verb = "Open";
                p.StartInfo.CreateNoWindow = true;
                p.Start();
            }
            catch { }
        }
        /// <summary>
        /// The help window is modeless, so the editor stays usable while it is open.
        /// </summary>
        private void EsquemasyPatrones(object sender, MouseButtonEventArgs e)
        {
            WindowAyuda windowAyuda = new WindowAyuda();
            windowAyuda.Show();
        }
        /// <summary>
        /// The default name is Archivo's file name with .jpg. The encoder is chosen from the
        /// extension, compared in lower case; any other extension is refused before rendering.
        /// </summary>
        private void Save_jpg_Esquema(object sender, MouseButtonEventArgs e)
        {
            pipeta = false;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            if (Archivo == "")
            {
                saveFileDialog.FileName = "esquema.jpg";
            }
            else
            {
                saveFileDialog.FileName = String.Format("{0}.jpg", System.IO.Path.GetFileNameWithoutExtension(Archivo));
            }

            saveFileDialog.DefaultExt = "jpg";
            saveFileDialog.AddExtension = true;
            saveFileDialog.Filter = "jpg files (*.jpg)|*.jpg|bmp files (*.bmp)|*.bmp|png files (*.png)|*.png";
            saveFileDialog.Title = "Save Image / Guardar Imagen";
            if ((bool)saveFileDialog.ShowDialog())
            {
                string extensionArchivo = System.IO.Path.GetExtension(saveFileDialog.FileName);
                extensionArchivo = extensionArchivo.ToLower();
                BitmapEncoder encoder;
                switch (extensionArchivo) {
                    case ".png":
                        encoder = new PngBitmapEncoder();
                        break;
                    case ".jpg":
                        encoder = new JpegBitmapEncoder();
                        break;
                    case ".bmp":
                        encoder = new BmpBitmapEncoder();
                        break;
                    default:
                        MessageBox.Show("Tipo de archivo no valido, use jpg, png o bmp.");
                        return;
                }
                // The background is white only while rendering, so empty and erased areas come out
                // on white; it is reset to transparent afterwards, also when writing fails.
                rocallas.Background = Brushes.White;
                Rect bounds = new Rect(rocallas.RenderSize);
                // At 96 DPI the bitmap's pixel size equals the layout size in device-independent
                // units.
                RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)bounds.Right, (int)bounds.Bottom, 96d, 96d, PixelFormats.Default);
                renderTargetBitmap.Render(rocallas);
                encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                MemoryStream ms = new MemoryStream();
                encoder.Save(ms);
                ms.Close();
                try
                {
                    // Encoding goes to memory first; only the write to disk is guarded.
                    System.IO.File.WriteAllBytes(saveFileDialog.FileName, ms.ToArray());
                }
                catch (Exception)
                {
                    MessageBox.Show("No se puede escribir el archivo.");
                }
                rocallas.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Redondea al entero más cercano; los valores medios van al par.
        /// </summary>
        private Int16 Redondear(double numero)
        {
            // Half values go to the even neighbour: 2.5 gives 2 and 3.5 gives 4. The whole-number
            // result is formatted and parsed back, so a value outside the Int16 range throws
            // OverflowException.
            return Int16.Parse(Math.Round(numero, MidpointRounding.ToEven).ToString());
        }

        /// <summary>
        /// Turns the picture at urlImagen into a pattern with one bead per pixel.
        /// </summary>
        private void Importar_Esquema(object sender, MouseButtonEventArgs e)
        {
            WindowImportar windowImportar = new WindowImportar();
            if ((bool)windowImportar.ShowDialog())
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(windowImportar.urlImagen);
                image.EndInit();
                double height = image.PixelHeight;
                double width = image.PixelWidth;
                // Pictures over 200 pixels on a side are decoded again with only the longer side
                // set to 200, so the decoder keeps the aspect ratio. Example: 400 × 300 decodes to
                // 200 × 150; a square 300 × 300 takes the else branch and becomes 200 × 200.
                // Nuevo_Esquema then clamps the height to 100, so only the first 100 rows of a
                // tall result are used.
                if (width > 200 || height > 200)
                {
                    image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(windowImportar.urlImagen);
                    if (width > height)
                    {
                        image.DecodePixelWidth = 200;
                    }
                    else
                    {
                        image.DecodePixelHeight = 200;
                    }
                    image.EndInit();
                }

                int pixelWidth = image.PixelWidth;
                int pixelHeight = image.PixelHeight;
                // Converting to Bgra32 fixes the byte order that the per-pixel copy below relies
                // on.
                FormatConvertedBitmap imageBgra = new FormatConvertedBitmap(image, PixelFormats.Bgra32, null, 0);
                byte[] pixel = new byte[4];
                Color[] coloresRocallas = new Color[pixelHeight*pixelWidth];
                int cont = 0;
                System.Windows.Int32Rect rect = new Int32Rect();
                for (int y = 0; y < pixelHeight; y++)
                {
                    for (int x = 0; x < pixelWidth; x++)
                    {
                        rect.X = x;
                        rect.Y = y;
                        rect.Width = 1;
                        rect.Height = 1;
                        try
                        {
                            // Each pixel is copied as four bytes in Bgra32, whatever the file's
                            // format, so byte 2 is red and byte 0 is blue. The alpha is forced to
                            // 255 so that every imported pixel becomes a visible bead.
                            imageBgra.CopyPixels(rect, pixel, 4, 0);
                        }
                        catch(Exception exception)
                        {
                            // A copy error shows the exception text and abandons the import,
                            // leaving the current pattern untouched.
                            MessageBox.Show(exception.ToString());
                            return;
                        }

                        coloresRocallas[cont].R = pixel[2];
                        coloresRocallas[cont].G = pixel[1];
                        coloresRocallas[cont].B = pixel[0];
                        coloresRocallas[cont].A = 255;
                        cont++;

                        
                    }
                }
                // Pixels were stored row by row, the order Nuevo_Esquema reads. The imported
                // pattern has no file yet, so Archivo is cleared.
                Archivo = "";
                Nuevo_Esquema(pixelWidth, pixelHeight, windowImportar.sTipoCuadricula, coloresRocallas);
            }
        }
    }
}
