using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using QUATEVIA.API.PP.UTILS.BD;

namespace QUATEVIA.API.PP.MCO.AGRAF
{
    /// <summary>
    ///  Cette classe initialise, charge et contrôle des données d’activité MCO en provenance du PMSI de Bretagne
    ///  Cette version accepte des RSA au format COPAME 2009-2 et intègre les règles de contrôle HcPri suite
    ///  à la circulaire "Objet : instructions relatives à l’utilisation de la version de production du 28 juin 2010 du guide méthodologique
    ///  de production des informations relatives à la T2A et des onze volumes des GHM pour la campagne tarifaire 2011."
    /// </summary>
    public class CtlSejOqn
    {
        //-------------------------------------------------------------------------------------------------------
        /// <summary>Définition de la librairie externe de conversion des formats COPAME en format texte CSV</summary>
        [DllImport("any2csv.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int any2csv(string sNomFicEnt, string sFicOut, string sNomRepOut, string sFic_Fmt);
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        // # Version n-1 - intègre la grille de l'année N-2 dans sa présentation N-1 à période égale,
        //                  les tarifs de l'année N-1 et la grille validée de la campagne n-1
        //                  Cela permet d'ignorer les taux de minoration qui ne sont pas encore diffusés
        //                  pour le stock d'activité d'une campagne donnée.
        // # Version n   - intègre la grille de l'année N-1 à période égale avec les tarifs de l'année N et les
        //                  grilles validées de la campagne n
        // # Version EXB - intègre les bases rembours par exb
        // # Version ACE - intègre les bases rembours par ace
        private const string TarifAnneeN = "tarif_2010.txt";
        private const string TarifAnneeN_1 =  "tarif_2009.txt";
        private const string TarifACEAnneeN = "tarif2010ACE.txt";
        private const string TarifACEAnneeN_1 = "tarif2009ACE.txt";
        private const string TarifEXB = "tarif_2010exb.txt";
        private const string TarifEXBN = "tarif_2010exb.txt";
        private const string TarifEXBN_1 = "tarif_2009exb.txt";
        //-------------------------------------------------------------------------------------------------------
         
        //-------------------------------------------------------------------------------------------------------
        private string ficrsa;    // RSA
        private string ficrsfa;   // RSFA points A B C et I
        private string ficrsf;    // RSF
        private string fictra;    // TRA
        private string refdir;    // Répertoire des références
        private string wksdir;    // Répertoire de travail
        private string logdir;    // Répertoire des journaux
        private string cnxstr;    // Chaine de connexion à la BD source
        private string fmtdir;    // Répertoire des formats
        //-------------------------------------------------------------------------------------------------------
        /// <summary>Constructeur de l'objet</summary>
        //-------------------------------------------------------------------------------------------------------
        public CtlSejOqn()
        {
            // All paths start out as empty strings except RefDir, which stays null until it is
            // set. The existence checks in ProcessControl then fail with an exception if a path
            // was never given.
            this.RSA_FileName = string.Empty;
            this.RSFA_FileName = string.Empty;
            this.TRA_FileName = string.Empty;
            this.RSF_FileName = string.Empty;
            this.WorkingDirectory = string.Empty;
            this.LogDirectory = string.Empty;
            this.FormatDescDir = string.Empty;
            this.ConnectionString = string.Empty;
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>Chemin du répertoire du journal MCO</summary>
        //-------------------------------------------------------------------------------------------------------
        public string LogDirectory
        {
            set
            {
                this.logdir = value;
            }

            get
            {
                return this.logdir;
            }
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>Chemin du fichier RSA à contrôler</summary>
        //-------------------------------------------------------------------------------------------------------
        public string RSA_FileName
        {
            set
            {
                this.ficrsa = value;
            }

            get
            {
                return this.ficrsa;
            }
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>Chemin du fichier RSF A à contrôler</summary>
        //-------------------------------------------------------------------------------------------------------
        public string RSFA_FileName
        {
            set
            {
                this.ficrsfa = value;
            }

            get
            {
                return this.ficrsfa;
            }
        }
        //-------------------------------------------------------------------------------------------------------
        
        //-------------------------------------------------------------------------------------------------------
        /// <summary>Chemin du fichier RSF à contrôler</summary>
        //-------------------------------------------------------------------------------------------------------
        public string RSF_FileName
        {
            set
            {
                this.ficrsf = value;
            }

            get
            {
                return this.ficrsf;
            }
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>Chemin du fichier TRA référencé pour le contrôle</summary>
        //-------------------------------------------------------------------------------------------------------
        public string TRA_FileName
        {
            set
            {
                this.fictra = value;
            }

            get
            {
                return this.fictra;
            }
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>Chemin du dossier contenant les fichiers de format</summary>
        //-------------------------------------------------------------------------------------------------------
        public string FormatDescDir
        {
            set
            {
                this.fmtdir = value;
            }

            get
            {
                return this.fmtdir;
            }
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>Chemin du dossier des références du contrôle</summary>
        //-------------------------------------------------------------------------------------------------------
        public string RefDir
        {
            set
            {
                this.refdir = value;
            }

            get
            {
                return this.refdir;
            }
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>Chemin du dossier de travail - contient des fichiers intermédiaires pendant le contrôle</summary>
        //-------------------------------------------------------------------------------------------------------
        public string WorkingDirectory
        {
            set
            {
                this.wksdir = value;
            }

            get
            {
                return this.wksdir;
            }
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>Chaine de connexion à la base de données</summary>
        //-------------------------------------------------------------------------------------------------------
        public string ConnectionString
        {
            set
            {
                this.cnxstr = value;
            }
            get
            {
                return this.cnxstr;
            }
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        // Importation d'un fichier converti en texte dans la table TableName
        //-------------------------------------------------------------------------------------------------------
        private void ImportFile(string File2Imp,string FileName,string TableName,string FmtName,string ErrorMessage)
        {
            try
            {
                // effacer le fichier résultat intermédiaire
                File.Delete(this.WorkingDirectory + "\\"+FileName);
                // effacer le fichier ini
                File.Delete(this.WorkingDirectory + "\\" + "schema.ini");
                
                // initiation de l'objet d'accès à la BD
                BDLib p = new BDLib(this.ConnectionString);

                // effacer la table intermédiaire
                p.doREQ_ACT("DROP TABLE " + TableName.ToUpper());
                
                // création du fichier intermédiaire (texte)
                if (any2csv(File2Imp, FileName, this.WorkingDirectory, FormatDescDir + "\\" + FmtName) != 0)
                {
                    throw new Exception(ErrorMessage);
                }

                // création de la table intermédiaire
                p.ImporterFichier(this.WorkingDirectory + "\\" + FileName, TableName, 1);

                // test si l'importation correspond à une table
                if (!p.TableExists(TableName.ToUpper()))
                {
                    throw new Exception("Problème lors de l'importation de la table [" + TableName.ToUpper() + "]");
                }
            }// fin du try
            catch (Exception ex)
            {
                // Only the message and inner exception are kept. The caller sees a plain
                // Exception, whatever the original type was.
                throw new Exception(ex.Message,ex.InnerException);
            }// enf catch
            finally
            {
                // effacer le fichier résultat intermédiaire
                File.Delete(this.WorkingDirectory + "\\"+FileName);
                // effacer le fichier ini
                File.Delete(this.WorkingDirectory + "\\" + "schema.ini");
            }
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>
        // Extraire les points A, B, C et I du fichier RSF_A
        /// </summary>
        //-------------------------------------------------------------------------------------------------------
        private void GetRSF_A_B_I()
        {
            // Each RSF-A record type goes to its own intermediate file in the working directory.
            // These names must match the ones Import2BD passes to ImportFile and deletes in its
            // finally block.
            string ficrsfa = this.WorkingDirectory + "\\" + "info_rsfa.imp.txt";
            string ficrsfb = this.WorkingDirectory + "\\" + "info_rsfb.imp.txt";
            string ficrsfc = this.WorkingDirectory + "\\" + "info_rsfc.imp.txt";
            string ficrsfi = this.WorkingDirectory + "\\" + "info_rsfi.imp.txt";

            // effacer les fichiers
            File.Delete(ficrsfa);
            File.Delete(ficrsfb);
            File.Delete(ficrsfi);
            File.Delete(ficrsfc);
            
            // Lecteur et écrivain d'enregistrement
            StreamReader sr = new StreamReader(this.RSFA_FileName,Encoding.Default);
            StreamWriter swrsfa = new StreamWriter(ficrsfa,false,Encoding.Default);
            StreamWriter swrsfb = new StreamWriter(ficrsfb,false,Encoding.Default);
            StreamWriter swrsfc = new StreamWriter(ficrsfc,false,Encoding.Default);
            StreamWriter swrsfi = new StreamWriter(ficrsfi,false,Encoding.Default);

            try
            {
                // Variable de stockage d'informations
                string line = string.Empty;
                int numseq = 0;
                string no_et = string.Empty;

                // lecture d'une ligne
                while ((line = sr.ReadLine()) != null) 
                {
                    // Transforme en Majuscules
                    line = line.ToUpper();

                    // Route vers le fichier correspondant
                    switch (line.Substring(10, 1))                   // A, B, C ou I
                    {
                        // RSF-A                            
                        case "A": numseq++;
                                  // The prefix is always 10 characters, so the imported column has
                                  // a fixed width. For example, the third A line is written with
                                  // the prefix 0000000003 followed by the line itself.
                                  swrsfa.WriteLine("{0}{1}", numseq.ToString().PadLeft(10, '0'), line);
                                  // This is the single character at index 32 of the A line. It is
                                  // kept so it can be copied onto the B and C lines that follow,
                                  // which lets those lines be joined without reading the A line
                                  // again.
                                  no_et = line.Substring(32, 1);
                                  break;
                        // RSF-B
                        case "B": swrsfb.WriteLine("{0}{1}{2}", numseq.ToString().PadLeft(10, '0'), no_et.PadLeft(1), line);
                            break;
                        // RSF-C
                        case "C": swrsfc.WriteLine("{0}{1}{2}", numseq.ToString().PadLeft(10, '0'), no_et.PadLeft(1), line);
                            break;
                        // RSF-I
                        case "I": swrsfi.WriteLine("{0}{1}", numseq.ToString().PadLeft(10, '0'), line);
                            break;
                    }// fin du switch
                }// fin du while

                // fermeture des  fichiers
                sr.Close();
                swrsfa.Close();
                swrsfb.Close();
                swrsfc.Close();
                swrsfi.Close();
            } // fin du try             
            catch (Exception ex)
            {
                // Only the message and inner exception are passed on. The stack trace of the
                // original exception does not reach the caller.
                throw new Exception(ex.Message, ex.InnerException);
            }// fin du catch
            finally
            {
                if (sr != null)
                    sr.Close();
                if (swrsfa != null)
                    swrsfa.Close();
                if (swrsfb != null)
                    swrsfb.Close();
                if (swrsfc != null)
                    swrsfc.Close();
                if (swrsfi != null)
                    swrsfi.Close();
            }// fin de finaly
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        // Mettre les points FACT des RSF dans un fichier temporaire
        //-------------------------------------------------------------------------------------------------------
        private void GetInfoRSF()
        {
            // Variables de stockages des fichiers intermédiaires
            string ficfact = this.WorkingDirectory + "\\" + "info_fact.imp.txt";

            // effacer les fichiers
            File.Delete(ficfact);

            // Lecteur et écrivain d'enregistrement
            StreamReader sr = new StreamReader(this.RSF_FileName, Encoding.Default);
            StreamWriter swfact = new StreamWriter(ficfact, false, Encoding.Default);

            // Variable de stockage d'informations
            string line = string.Empty;
            int numseq = 0;

            try
            {
                // lecture d'une ligne
                while ((line = sr.ReadLine()) != null)
                {
                    // Mettre en Majuscules
                    line = line.ToUpper();

                    // Route vers le fichier correspondant
                    switch (line.Substring(0, 1))
                    {
                        // Point FACT                            
                        case "A": numseq++;
                                  // The same zero-padded 10-digit prefix is used as for the RSF-A
                                  // split. For example, the fifth A line gets 0000000005.
                                  swfact.WriteLine("{0}{1}", numseq.ToString().PadLeft(10, '0'), line);
                                  break;
                    }// fin du switch
                }// fin du while

                // fermeture des fichiers
                sr.Close();
                swfact.Close();
            } // fin du try             
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }// fin du catch
            finally
            {
                if (sr != null)
                    sr.Close();
                if (swfact != null)
                    swfact.Close();
            }// fin de finaly
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>
        // Recherche de valeurs potentiellemnt erronées et correction
        /// </summary>
        //-------------------------------------------------------------------------------------------------------
        private void Init_Data_BD()
        {
            // This step needs INFO_RSA, INFO_RSFA, INFO_RSFB, INFO_TRA and INFO_RSFI to exist
            // already, so it runs last in Import2BD.
            try 
	        {
                // initiation de l'objet d'accès à la BD
                BDLib p = new BDLib(this.ConnectionString);

                // verifier si les champs de la table INFO_RSA ne sont pas vides
                p.doREQ_ACT("UPDATE INFO_RSA SET TYPSEJ='X' WHERE TYPSEJ IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSA SET MOISOR='X' WHERE TYPSEJ IS NULL");

                // verifier si les champs de la table INFO_RSFA ne sont pas vides
                p.doREQ_ACT("UPDATE INFO_RSFA SET NATOP=' ' WHERE NATOP IS NULL");
                // Missing amounts become '0' so that later sums and comparisons in the rules do
                // not become NULL.
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_BR_PH='0' WHERE TOTAL_BR_PH IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_MR_PH='0' WHERE TOTAL_MR_PH IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_HON_FACT='0' WHERE TOTAL_HON_FACT IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_HON_MR='0' WHERE TOTAL_HON_MR IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_PART_ASS_AVT_OC='0' WHERE TOTAL_PART_ASS_AVT_OC IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_MR_OC_PH='0' WHERE TOTAL_MR_OC_PH IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_MR_OC_HON='0' WHERE TOTAL_MR_OC_HON IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_FACT_PH='0' WHERE TOTAL_FACT_PH IS NULL");
                // Text that is not numeric becomes '0' as well. The rules can then treat these
                // columns as numbers.
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_BR_PH='0' WHERE NOT ISNUMERIC(TOTAL_BR_PH)");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_MR_PH='0' WHERE NOT ISNUMERIC(TOTAL_MR_PH)");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_HON_FACT='0' WHERE NOT ISNUMERIC(TOTAL_HON_FACT)");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_HON_MR='0' WHERE NOT ISNUMERIC(TOTAL_HON_MR)");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_PART_ASS_AVT_OC='0' WHERE NOT ISNUMERIC(TOTAL_PART_ASS_AVT_OC)");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_MR_OC_PH='0' WHERE NOT ISNUMERIC(TOTAL_MR_OC_PH)");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_MR_OC_HON='0' WHERE NOT ISNUMERIC(TOTAL_MR_OC_HON)");
                p.doREQ_ACT("UPDATE INFO_RSFA SET TOTAL_FACT_PH='0' WHERE NOT ISNUMERIC(TOTAL_FACT_PH)");

                // verifier si les champs de la table INFO_RSFB ne sont pas vides
                p.doREQ_ACT("UPDATE INFO_RSFB SET NATOP=' ' WHERE NATOP IS NULL");
                // The placeholder is five spaces, so a missing CODE still has the usual width.
                p.doREQ_ACT("UPDATE INFO_RSFB SET CODE='     ' WHERE CODE IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSFB SET QTE='0' WHERE QTE IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSFB SET COEF='0' WHERE COEF IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSFB SET COEF_MCO='0' WHERE COEF_MCO IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSFB SET PU='0' WHERE PU IS NULL");
                p.doREQ_ACT("UPDATE INFO_RSFB SET MNT_BR='0' WHERE MNT_BR IS NULL");
                // A missing GHS is set to '0' before normalisation, so it never matches a real
                // tariff code.
                p.doREQ_ACT("UPDATE INFO_RSFB SET GHS='0' WHERE GHS IS NULL");
                // Formater GHS pour DS du GHS
                p.doREQ_ACT("UPDATE  INFO_RSFB SET GHS=CSTR(CLNG(GHS)) WHERE ISNUMERIC(GHS)");
                p.doREQ_ACT("UPDATE INFO_RSFB SET QTE='0' WHERE NOT ISNUMERIC(QTE)");
                p.doREQ_ACT("UPDATE INFO_RSFB SET COEF='0' WHERE NOT ISNUMERIC(COEF)");
                p.doREQ_ACT("UPDATE INFO_RSFB SET COEF_MCO='0' WHERE NOT ISNUMERIC(COEF_MCO)");
                p.doREQ_ACT("UPDATE INFO_RSFB SET PU='0' WHERE NOT ISNUMERIC(PU)");
                p.doREQ_ACT("UPDATE INFO_RSFB SET MNT_BR='0' WHERE NOT ISNUMERIC(MNT_BR)");
                p.doREQ_ACT("UPDATE INFO_RSFB SET GHS='0' WHERE GHS IS NULL");

                // Formater GHS pour DS du GHS
                p.doREQ_ACT("UPDATE  INFO_RSA SET GHS=CSTR(CLNG(GHS)) WHERE ISNUMERIC(GHS)");

                // Création d'INDEXes pour accélérer le traitemet
                p.doREQ_ACT("CREATE INDEX id1 ON INFO_RSA(NOSEQ)");
                p.doREQ_ACT("CREATE INDEX id2 ON INFO_RSA(GHM)");
                p.doREQ_ACT("CREATE INDEX id3 ON INFO_RSA(MOISOR)");
                p.doREQ_ACT("CREATE INDEX id4 ON INFO_RSA(TYPSEJ)");

                p.doREQ_ACT("CREATE INDEX id5 ON INFO_RSFA(NOSEQ)");
                p.doREQ_ACT("CREATE INDEX id6 ON INFO_RSFA(NOFACT)");
                p.doREQ_ACT("CREATE INDEX id7 ON INFO_RSFA(NATOP)");

                p.doREQ_ACT("CREATE INDEX id8 ON INFO_RSFB(NOSEQ)");
                p.doREQ_ACT("CREATE INDEX id9 ON INFO_RSFB(NOFACT)");
                p.doREQ_ACT("CREATE INDEX id10 ON INFO_RSFB(CODE)");
                p.doREQ_ACT("CREATE INDEX id11 ON INFO_RSFB(GHS)");
                 
                p.doREQ_ACT("CREATE INDEX ID12 ON INFO_TRA(NOSEQ)");
                p.doREQ_ACT("CREATE INDEX ID13 ON INFO_TRA(NUMRSS)");

                p.doREQ_ACT("CREATE INDEX id14 ON INFO_RSFI(NOSEQ)");
                p.doREQ_ACT("CREATE INDEX id15 ON INFO_RSFI(NOFACT)");
            } 
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
	    }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>
        // Création des tables BD nécessaires à l'exécution du moteur de regles MCO
        /// </summary>
        //-------------------------------------------------------------------------------------------------------
        private void Import2BD()
        {
            try
            {
                // IMPORTATION DES RESULTATS
                // -----------------------------------------
                // RSA
                this.ImportFile(this.RSA_FileName,"info_rsa.txt","INFO_RSA","info_rsa.fmt", "Problème lors de la récupération des informations du RSA");
                // Découper les fichiers A,B,C et I du RSF
                this.GetRSF_A_B_I();
                // Mettre les points FACT des RSF dans un fichier temporaire
                this.GetInfoRSF();
                // Information du RSF
                this.ImportFile(this.WorkingDirectory + "\\" + "info_fact.imp.txt","info_fact.txt","INFO_FACT","info_fact.fmt", "Problème lors de la récupération des informations du RSF");
                // RSF-A
                this.ImportFile(this.WorkingDirectory + "\\" + "info_rsfa.imp.txt","info_rsfa.txt","INFO_RSFA","info_rsfa.fmt", "Problème lors de la récupération des informations du RSF-A");
                // RSF-B
                this.ImportFile(this.WorkingDirectory + "\\" + "info_rsfb.imp.txt","info_rsfb.txt","INFO_RSFB","info_rsfb.fmt", "Problème lors de la récupération des informations du RSF-B");
                // RSF-C
                this.ImportFile(this.WorkingDirectory + "\\" + "info_rsfc.imp.txt","info_rsfc.txt","INFO_RSFC","info_rsfc.fmt", "Problème lors de la récupération des informations du RSF-C");
                // RSF-I
                this.ImportFile(this.WorkingDirectory + "\\" + "info_rsfi.imp.txt","info_rsfi.txt","INFO_RSFI","info_rsfi.fmt", "Problème lors de la récupération des informations du RSF-I");
                // TRA
                this.ImportFile(this.TRA_FileName,"info_tra.txt","INFO_TRA","info_tra.fmt", "Problème lors de la récupération des informations de correspondance RSS-RSA");
                //-----------------------------------------
                this.Init_Data_BD();
            }// fin du try
            catch (Exception ex)
            {
                throw new Exception(ex.Message,ex.InnerException);
            }// enf catch
            finally
            {
                // Intermediate files are removed even when an import fails, so the next run starts
                // from an empty working state.
                File.Delete(this.WorkingDirectory + "\\" + "info_rsa.txt");
                File.Delete(this.WorkingDirectory + "\\" + "info_tra.txt"); 
                File.Delete(this.WorkingDirectory + "\\" + "info_rsfa.txt");
                File.Delete(this.WorkingDirectory + "\\" + "info_rsfb.txt");
                File.Delete(this.WorkingDirectory + "\\" + "info_rsfa.imp.txt");
                File.Delete(this.WorkingDirectory + "\\" + "info_rsfb.imp.txt");
                File.Delete(this.WorkingDirectory + "\\" + "info_rsfc.imp.txt");
                File.Delete(this.WorkingDirectory + "\\" + "info_rsfi.imp.txt");
                File.Delete(this.WorkingDirectory + "\\" + "info_fact.imp.txt");
                File.Delete(this.WorkingDirectory + "\\" + "info_fact.txt");
            }// fin du finally
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        // Création du fichier schema.ini correspondant au fichier RefName
        //-------------------------------------------------------------------------------------------------------
        private void Creer_FicIni(string RefName)
        {
            // Récupération du nom du fichier
            string NomFicIni = this.RefDir + "\\" + "schema.ini";

            // effacer le fichier
            File.Delete(NomFicIni);

            // Lecteur et écrivain d'enregistrement
            StreamWriter sw = new StreamWriter(NomFicIni,false,Encoding.Default);

            // Formatage du fichier
            try
            {
                sw.WriteLine("[{0}]", RefName);
                sw.WriteLine("ColNameHeader=False");
                // Tariff files use semicolons as separators and commas as the decimal mark, with
                // no header line.
                sw.WriteLine("Format=Delimited(;)");
                sw.WriteLine("MaxScanRows=10");
                sw.WriteLine("CharacterSet=ANSI");
                sw.WriteLine("DecimalSymbol=,");
                sw.WriteLine("CurrencyDecimalSymbol=,");
                // GHS is read as text so its leading zeros survive the import. They are stripped
                // later with CSTR(CLNG()).
                sw.WriteLine("col1=GHS Text Width 4");
                sw.WriteLine("col2=TARIF DOUBLE");
                
                // fermeture du fichier ouvert
                sw.Close();
            }// fin du try
            catch (System.Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }// enf du catch
            finally
            {
                if (sw != null)
                    sw.Close();
            }// fin finaly
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        // Création du fichier schema.ini correspondant au fichier RefName
        //-------------------------------------------------------------------------------------------------------
        private void Creer_FicIniEXB(string RefName)
        {
            // Récupération du nom du fichier
            string NomFicIni = this.RefDir + "\\" + "schema.ini";

            // effacer le fichier
            File.Delete(NomFicIni);

            // Lecteur et écrivain d'enregistrement
            StreamWriter sw = new StreamWriter(NomFicIni, false, Encoding.Default);

            // Formatage du fichier
            try
            {
                sw.WriteLine("[{0}]", RefName);
                sw.WriteLine("ColNameHeader=False");
                sw.WriteLine("Format=Delimited(;)");
                sw.WriteLine("MaxScanRows=10");
                sw.WriteLine("CharacterSet=ANSI");
                sw.WriteLine("DecimalSymbol=,");
                sw.WriteLine("CurrencyDecimalSymbol=,");
                sw.WriteLine("col1=GHS Text Width 4");
                sw.WriteLine("col2=TARIF DOUBLE");
                // EXB files have two more numeric columns after the tariff. They have the same
                // layout as Creer_FicIni otherwise.
                sw.WriteLine("col3=FORFAITEXB DOUBLE");
                sw.WriteLine("col4=TARIFEXB DOUBLE");
                // fermeture du fichier ouvert
                sw.Close();
            }// fin du try
            catch (System.Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }// enf du catch
            finally
            {
                if (sw != null)
                    sw.Close();
            }// fin finaly
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        // Chargement des références des groupes tarifs
        //-------------------------------------------------------------------------------------------------------
        private void LoadRefsTarifs(string NomFic,string NomTable)
        {
            // Récupération du nom complet du fichier de tarifs
            string NomFicTarifs = this.RefDir + "\\" + NomFic;

            try
            {
                // initiation de l'objet d'accès à la BD
                BDLib p = new BDLib(this.ConnectionString);

                // test si le fichier des tarifs existe
                if (!File.Exists(NomFicTarifs))
                {
                    throw new FileNotFoundException("Fichier de tarifs inexistant !",NomFicTarifs);
                }

                // création du fichier .INI
                this.Creer_FicIni(NomFic);

                // supprimer la table
                p.doREQ_ACT("DROP TABLE " + NomTable);

                // Importation de la table des références dans la base de données
                p.ImporterFichier(NomFicTarifs,NomTable,1);

                // test si l'importation a réussi
                if (!p.TableExists(NomTable))
                {
                    throw new Exception("Table des tarifs non trouvée : [" + NomTable + "]");
                }

                // Supprimer les 0 à gauche des nombres pour faire une jointure sur des chaines de caractères
                p.doREQ_ACT("UPDATE " + NomTable + " SET TARIF=0 WHERE TARIF IS NULL");
                // This uses the same normalisation as the GHS in INFO_RSA and INFO_RSFB. Without
                // it, "0045" here would not join with "45" there.
                p.doREQ_ACT("UPDATE " + NomTable + " SET GHS=CSTR(CLNG(GHS)) WHERE ISNUMERIC(GHS)");
            }// fin du try
            catch (System.Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }// fin du catch
            finally
            {
                // Supprimer le fichier de format
                File.Delete(this.RefDir + "\\" + "schema.ini");
            }// fin du finally
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        // Chargement des références des groupes tarifs
        //-------------------------------------------------------------------------------------------------------
        private void LoadRefsTarifsEXB(string NomFic, string NomTable)
        {
            // Récupération du nom complet du fichier de tarifs
            string NomFicTarifs = this.RefDir + "\\" + NomFic;

            try
            {
                // initiation de l'objet d'accès à la BD
                BDLib p = new BDLib(this.ConnectionString);

                // test si le fichier des tarifs existe
                if (!File.Exists(NomFicTarifs))
                {
                    throw new FileNotFoundException("Fichier de tarifs inexistant !", NomFicTarifs);
                }

                // création du fichier .INI
                this.Creer_FicIniEXB(NomFic);

                // supprimer la table
                p.doREQ_ACT("DROP TABLE " + NomTable);

                // Importation de la table des références dans la base de données
                p.ImporterFichier(NomFicTarifs, NomTable, 1);

                // test si l'importation a réussi
                if (!p.TableExists(NomTable))
                {
                    throw new Exception("Table des tarifs non trouvée : [" + NomTable + "]");
                }

                // Supprimer les 0 à gauche des nombres pour faire une jointure sur des chaines de caractères
                p.doREQ_ACT("UPDATE " + NomTable + " SET TARIF=0 WHERE TARIF IS NULL");
                p.doREQ_ACT("UPDATE " + NomTable + " SET GHS=CSTR(CLNG(GHS)) WHERE ISNUMERIC(GHS)");
            }// fin du try
            catch (System.Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }// fin du catch
            finally
            {
                // Supprimer le fichier de format
                File.Delete(this.RefDir + "\\" + "schema.ini");
            }// fin du finally
        }
        //-------------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------------
        /// <summary>
        // Lancement du contrôle sur les differents éléments fournis par les utilisateurs
        /// </summary>
        //-------------------------------------------------------------------------------------------------------
        public void ProcessControl()
        {
            try
            {
                // création du répertoire de travail si nécessaire
                if (!Directory.Exists(this.WorkingDirectory))
                {
                    Directory.CreateDirectory(this.WorkingDirectory);
                }// fin du if

                // création du répertoire des journaux si nécessaire
                if (!Directory.Exists(this.LogDirectory))
                {
                    Directory.CreateDirectory(this.LogDirectory);
                }// fin du if

                // vérifier si le fichier RSF d'entrée existe bien
                if (!File.Exists(this.RSF_FileName))
                {
                    throw new FileNotFoundException("Fichier de RSF inexistant !",this.RSF_FileName);
                }

                // vérifier si le fichier RSA d'entrée existe bien
                if (!File.Exists(this.RSA_FileName))
                {
                    throw new FileNotFoundException("Fichier de RSA inexistant !",this.RSA_FileName);
                }

                // vérifier si le fichier RSFA d'entrée existe bien
                if (!File.Exists(this.RSFA_FileName))
                {
                    throw new FileNotFoundException("Fichier RSF A inexistant !",this.RSFA_FileName);
                }

                // vérifier si le fichier TRA existe bien
                if (!File.Exists(this.TRA_FileName))
                {
                    throw new FileNotFoundException("Fichier de correspondance TRA inexistant !",this.TRA_FileName);
                }

                // These checks run before any table is dropped or reloaded, so a bad setup leaves
                // the database untouched.
                if (!Directory.Exists(this.FormatDescDir))
                {
                    throw new DirectoryNotFoundException("Dossier de description de formats inexistant !");
                }

                if (!Directory.Exists(this.RefDir))
                {
                    throw new DirectoryNotFoundException("Dossier des références inexistant !");
                }

                // chargement de la référence tarifs pour  l'année N-1 et l'année n
                this.LoadRefsTarifs(CtlSejOqn.TarifAnneeN_1,"TarifAnneeN_1");
                this.LoadRefsTarifs(CtlSejOqn.TarifAnneeN, "TarifAnneeN");

                // chargement de la référence tarifs pour EXB
                this.LoadRefsTarifsEXB(CtlSejOqn.TarifEXB, "TarifEXB");
                this.LoadRefsTarifsEXB(CtlSejOqn.TarifEXBN, "TarifEXBN");
                this.LoadRefsTarifsEXB(CtlSejOqn.TarifEXBN_1, "TarifEXBN_1");

                //chargement de la référence tarifs pour ACE
                this.LoadRefsTarifs(CtlSejOqn.TarifACEAnneeN_1, "TarifACEAnneeN_1");
                this.LoadRefsTarifs(CtlSejOqn.TarifACEAnneeN, "TarifACEAnneeN");
                
                // Importation des fichiers des résultats dans la base de données
                this.Import2BD();    

                // Test avec le moteur de règles de décembre
                MCOPriRules p = new MCOPriRules();
                p.ConnectionString = this.ConnectionString;
                p.LogDirectory = this.LogDirectory;
                // Application des principales règles de contrôle HcPri suite
                // la circulaire "Objet : instructions relatives à l’utilisation de la version de production du
                // 28 juin 2010 du guide méthodologique de production des informations relatives à la T2A et des
                // onze volumes des GHM pour la campagne tarifaire 2011."
                p.ApplyRules();
            }// fin du try
            catch (System.Exception ex)
            {
                throw new Exception(ex.Message,ex.InnerException);
            }// fin du catch
        }
        //-------------------------------------------------------------------------------------------------------

    } // fin de la classe CtlSejOqn
} // fin de namespace QUATEVIA.API.PP.MCO.AGRAF
