using System;
using System.Data.OleDb;

namespace QUATEVIA.API.PP.UTILS.BD
{
    /// <summary>
    ///  Accès à la base de données Jet par OLE DB : requêtes action et sélection, importation des
    ///  fichiers texte décrits par un schema.ini, et test d'existence d'une table.
    /// </summary>
    public class BDLib
    {
        //-------------------------------------------------------------------------------------------------------
        private string cnxstr;    // Chaine de connexion à la BD
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>Constructeur de l'objet</summary>
        //-------------------------------------------------------------------------------------------------------
        public BDLib(string connectionString)
        {
            this.cnxstr = connectionString;
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>Exécution d'une requête action</summary>
        //-------------------------------------------------------------------------------------------------------
        public void doREQ_ACT(string sReq)
        {
            // Les règles suppriment leurs tables de travail avant de les créer, même au premier
            // passage : supprimer une table qui n'existe pas ne fait rien.
            string req = sReq.Trim();
            if (req.StartsWith("DROP TABLE ", StringComparison.OrdinalIgnoreCase) && !this.TableExists(req.Substring(11).Trim()))
            {
                return;
            }

            this.Executer(sReq, false);
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>Première valeur de la première ligne d'une requête de sélection, chaîne vide sans ligne</summary>
        //-------------------------------------------------------------------------------------------------------
        public object doREQ_SEL(string sReq)
        {
            return this.Executer(sReq, true);
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        // Exécution d'une requête sur une connexion ouverte pour elle seule
        //-------------------------------------------------------------------------------------------------------
        private object Executer(string sReq, bool bSelection)
        {
            OleDbConnection cn = new OleDbConnection(this.cnxstr);
            OleDbCommand cmd = null;
            try
            {
                cn.Open();
                cmd = new OleDbCommand(sReq, cn);
                if (!bSelection)
                {
                    return cmd.ExecuteNonQuery();
                }
                OleDbDataReader dr = cmd.ExecuteReader();
                object valeur = dr.Read() ? dr[0] : string.Empty;
                dr.Close();
                return valeur;
            }// fin du try
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }// fin du catch
            finally
            {
                if (cmd != null) cmd.Dispose();
                cn.Close();
                cn.Dispose();
            }// fin du finally
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>
        ///  Importation d'un fichier texte délimité dans une nouvelle table, par le pilote texte de Jet,
        ///  tel que le décrit le schema.ini de son dossier (section au nom du fichier)
        /// </summary>
        /// <param name="iFormat">format du fichier : 1, texte décrit par schema.ini</param>
        //-------------------------------------------------------------------------------------------------------
        public void ImporterFichier(string sFichier, string sTable, int iFormat)
        {
            // dossier et nom du fichier ; le pilote texte écrit le point du nom avec un #
            int i = sFichier.LastIndexOfAny(new char[] { '\\', '/' });
            this.doREQ_ACT("SELECT * INTO [" + sTable + "] FROM [Text;DATABASE=" + sFichier.Substring(0, i) + "].["
                + sFichier.Substring(i + 1).Replace('.', '#') + "]");
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>Test d'existence d'une table de la base</summary>
        //-------------------------------------------------------------------------------------------------------
        public bool TableExists(string sTable)
        {
            try
            {
                this.doREQ_SEL("SELECT * FROM [" + sTable + "] WHERE 1=0");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        //-------------------------------------------------------------------------------------------------------
    } // fin de la classe BDLib
} // fin de namespace QUATEVIA.API.PP.UTILS.BD
