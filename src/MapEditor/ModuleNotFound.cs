using System;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
    /// <summary>
    /// Formulář pro řešení problému chybějícího modulu v mapě.
    /// </summary>
    public partial class ModuleNotFound : Form
    {
        private string moduleType = "";
        internal string foundModule = "";
        private ModuleMap moduleMap;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="moduleMap">Mapa modulů.</param>
        /// <param name="moduleType">Jméno modulu.</param>
        public ModuleNotFound(ModuleMap moduleMap, string moduleType)
        {
            this.moduleMap = moduleMap;
            this.moduleType = moduleType;
            // label1 is created by InitializeComponent, so its text can only be set after this
            // call.
            InitializeComponent();
            //Nastaví text v p-labelu o chybějícím modulu.
            label1.Text = "A problem has occured while loading a map. Module \"" + moduleType + "\" was not found.";
        }

        /// <summary>
        /// Obsluha pro zastavení načítání mapy.
        /// </summary>
        /// <param name="sender">Objekt volající událost.</param>
        /// <param name="e">Parametr události.</param>
        private void stopLoading_Click(object sender, EventArgs e)
        {
            // Each button stores its choice on the map before closing, so the caller reads the
            // outcome from moduleNotFoundResult.
            moduleMap.moduleNotFoundResult = Core.ModuleNotFoundResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Obsluha pro nalezení modulu.
        /// </summary>
        /// <param name="sender">Objekt volající událost.</param>
        /// <param name="e">Parametr události.</param>
        private void find_Click(object sender, EventArgs e)
        {
            //Spustí vyhledání modulu.
            moduleMap.StartFindModule(this, this.moduleType);
            // An empty foundModule means no module was chosen, so the dialog stays open for
            // another choice.
            if (this.foundModule != "")
            {
                moduleMap.moduleNotFoundResult = Core.ModuleNotFoundResult.ModuleFound;
                // Copy the name to the map before closing, because the map reads the result rather
                // than this form.
                moduleMap.foundModule = foundModule;
                this.Close();
            }
        }

        /// <summary>
        /// Closes the dialog without setting any result on the map.
        /// </summary>
        public void closeMe()
        {
            this.Close();
        }
        
        /// <summary>
        /// Obsluha pro načtení mapy bez modulu.
        /// </summary>
        /// <param name="sender">Objekt volající událost.</param>
        /// <param name="e">Parametr události.</param>
        private void loadWithout_Click(object sender, EventArgs e)
        {
            moduleMap.moduleNotFoundResult = Core.ModuleNotFoundResult.LoadWithout;
            this.Close();
        }
    }
}
