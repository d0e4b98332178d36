using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UserUtility.Windows
{
    /// <summary>
    /// Browses the folders (and the files, unless soloCartelle) from the drives down: a double
    /// click opens a folder, a click puts an item in the path box, OK returns the path in the box
    /// when it exists. Result stays null when the window is cancelled.
    /// </summary>
    public partial class PathSelectorWindow : Window
    {
        private bool soloCartelle;
        private string corrente;

        public PathSelectorWindow()
        {
            InitializeComponent();
        }

        public string Result { get; private set; }

        /// <param name="percorso">folder shown first; the drives when it does not exist</param>
        public void Initialize(bool soloCartelle, string percorso)
        {
            this.soloCartelle = soloCartelle;
            Title = soloCartelle ? "Seleziona cartella" : "Seleziona file";
            Apri(Directory.Exists(percorso) ? Path.GetFullPath(percorso) : null);
        }

        private void Apri(string cartella)
        {
            corrente = cartella;
            txtPercorso.Text = cartella ?? string.Empty;
            lst.Items.Clear();
            try
            {
                IEnumerable<string> voci = cartella == null ? Directory.GetLogicalDrives()
                    : Directory.GetDirectories(cartella).Concat(soloCartelle ? new string[0] : Directory.GetFiles(cartella));
                foreach (string voce in voci)
                    lst.Items.Add(new ListBoxItem { Content = cartella == null ? voce : Path.GetFileName(voce), Tag = voce });
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                // An unreadable folder is shown empty.
            }
        }

        private void Lst_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lst.SelectedItem is ListBoxItem item) txtPercorso.Text = (string)item.Tag;
        }

        private void Lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(lst.SelectedItem is ListBoxItem item)) return;
            if (Directory.Exists((string)item.Tag))
                Apri((string)item.Tag);
            else
                BtnOk_Click(sender, e);
        }

        private void BtnSu_Click(object sender, RoutedEventArgs e)
        {
            if (corrente != null) Apri(new DirectoryInfo(corrente).Parent?.FullName);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(txtPercorso.Text) && (soloCartelle || !File.Exists(txtPercorso.Text))) return;
            Result = txtPercorso.Text;
            Close();
        }
    }
}
