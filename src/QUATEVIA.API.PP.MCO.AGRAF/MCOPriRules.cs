/*
 * Runs a fixed series of checks over billing tables in an OLE DB database and writes the stays
 * that fail them to two report files. ApplyRules drives the run in order: Preprocess rebuilds the
 * result, label and count tables; PreprocessACE moves the ACE stays, picked by their billing
 * codes, into *_ACE tables; Process and ProcessACE write (test code, NOSEQ) pairs into
 * RES_CTL_MT2A; PostProcess counts them per code into SYNTH_CTL_MT2A; CreateLog and CreateLogACE
 * print the codes below and above 100. Each step opens its own BDLib on ConnectionString and
 * passes one SQL statement per doREQ_ACT call. All shared state therefore lives in database
 * tables. Many steps delete rows that earlier steps wrote, so the call order matters.
 */
using System;
using System.Text;
using QUATEVIA.API.PP.UTILS.BD;
using System.IO;
using System.Data.OleDb;

namespace QUATEVIA.API.PP.MCO.AGRAF
{
    /// <summary>
    /// Besides its constructor and the two settings, ApplyRules is the only public member. Every
    /// other method is private and reaches the database on its own, either through a new BDLib or,
    /// in the report methods, through an OleDbConnection.
    /// </summary>
    public class MCOPriRules
    {
        /// <summary>
        /// Répertoire de travail
        /// </summary>
        string logdir;
        /// <summary>
        /// Both settings start empty and must be set before ApplyRules runs. With an empty
        /// LogDirectory, Directory.Exists returns false and Directory.CreateDirectory throws
        /// ArgumentException. Every database call also receives ConnectionString exactly as stored
        /// here.
        /// </summary>
        public MCOPriRules()
        {
            LogDirectory = string.Empty;
            ConnectionString = string.Empty;
        }

        /// <summary>
        /// Propriété logDirectory : répertoire de travail ( répertoire contenant la base de données).
        /// </summary>
        public string LogDirectory
        {
            set
            {
                logdir = value;
            }
            get
            {
                return logdir;
            }
        }

        /// <summary>
        /// Chaine de connexion à utiliser dans le code OLE DB, la base utilisant le provider JET.
        /// </summary>
        string cnxstr;
        /// <summary>
        /// Each step reads this value when it builds its BDLib or OleDbConnection. Changing it
        /// between steps would point later steps at another database.
        /// </summary>
        public string ConnectionString
        {
            set
            {
                cnxstr = value;
            }
            get
            {
                return cnxstr;
            }
        }

        #region Modules d'initialisation

        //-- Initialisation de la Table des couples (règle, résultat du test)
        void InitLibTest()
        {
            // Fills LIB_CTL_MT2A with one label per test code written by Process. The reports
            // print only codes that have a row here, because they join SYNTH_CTL_MT2A to this
            // table. The table must already exist; Preprocess creates it empty just before this
            // call, so the labels are never doubled across runs.
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);

                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(1,'Séjours sans RSF-B mais avec un total BR prestation hospitalière RSF-A non nul')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(2,'Séjours en CMD 90 (hors 90H02Z et 90H03Z)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(3,'Séjours en prestation inter-établissement')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(4,'Séjours chirurgie esthétique ou dialyse péritonéale')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(5,'Séjours avec prestation PJ')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(6,'Séjours avec code prestation non renseigné')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(7,'RSF-A à 0 avec des lignes de RSF-B')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(8,'Annulation de facture ne correspondant pas à une facture')");
                // Codes 910 and 911 are above 100. CreateLog, which selects NOTEST<100, therefore
                // skips them, and CreateLogACE, which selects NOTEST>100, lists them with the ACE
                // codes.
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(910,'V10 Séjours ou factures avec plusieurs GHS hors cas admis')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(911,'V11 Séjours ou factures avec plusieurs GHS hors cas admis')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(10,'Factures sans GHS hors cas admis')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(11,'RSF-B avec GHS non retrouvé table tarif')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(12,'RSF-B avec PU différent du tarif BO')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(13,'RSF-B avec une BR différente du calcul')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(14,'RSF-B avec GHS des suppléments journaliers à 0 ou non renseigné')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(16,'RSF-I: EXB dans RSA, Nature fin séjour=B et montant BR incorrect')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(18,'RSF-I: EXB dans RSA, Nature fin séjour différent de B et montant BR incorrect')");
                // The doubled quote is the SQL escape for one apostrophe inside a literal, so the
                // stored label reads d' EXB.
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(20,'RSF-I: Pas d'' EXB dans RSA, Nature fin séjour=B et montant BR incorrect')");
            }
            catch (Exception e)
            {
                // A failure leaves as a new Exception that carries the caught message and the
                // caught exception's InnerException. It climbs through Preprocess to ApplyRules,
                // which wraps it the same way.
                throw new Exception(e.Message, e.InnerException);
            }
        }
        //-- Gestion Libelle ACE --
        void InitLibTestACE()
        {
            // Adds the labels for codes 101 to 122 to the same LIB_CTL_MT2A table. Codes 107 to
            // 114 and 115 to 122 each follow the order FFM, ATU, SE1, SE2, SE3, SE4, FSD, VDE.
            // That matches the per-code blocks in Process_T107To122, so a label and its check
            // share a number.
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);

                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(101,'RSF-B sans RSF-A associé')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(102,'RSF-B avec prestation GHS')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(103,'Annulation de facture ne correspondant pas à une facture')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(104,'Doublons sauf cas autorisés')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(105,'Mauvaise combinaison FTN, FTG, FTR et ATU, FFM et SE')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(106,'Mauvaise combinaison ATU et FFM')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(107,'RSF-B avec PU différent du tarif BO (FFM)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(108,'RSF-B avec PU différent du tarif BO (ATU)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(109,'RSF-B avec PU différent du tarif BO (SE1)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(110,'RSF-B avec PU différent du tarif BO (SE2)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(111,'RSF-B avec PU différent du tarif BO (SE3)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(112,'RSF-B avec PU différent du tarif BO (SE4)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(113,'RSF-B avec PU différent du tarif BO (FSD)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(114,'RSF-B avec PU différent du tarif BO (VDE)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(115,'RSF-B avec une BR différente du calcul (FFM)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(116,'RSF-B avec une BR différente du calcul (ATU)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(117,'RSF-B avec une BR différente du calcul (SE1)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(118,'RSF-B avec une BR différente du calcul (SE2)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(119,'RSF-B avec une BR différente du calcul (SE3)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(120,'RSF-B avec une BR différente du calcul (SE4)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(121,'RSF-B avec une BR différente du calcul (FSD)')");
                o.doREQ_ACT("INSERT INTO LIB_CTL_MT2A(NOTEST,LIBELLE) VALUES(122,'RSF-B avec une BR différente du calcul (VDE)')");

            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }
        #endregion

        #region "Modules de pre-traitement"
        //Pré-Traitement
        void Preprocess()
        {
            // Rebuilds the three tables that later steps share. RES_CTL_MT2A holds one row per
            // test code and flagged NOSEQ, LIB_CTL_MT2A holds the labels, and SYNTH_CTL_MT2A holds
            // the counts PostProcess adds. Dropping first keeps rows from an earlier run out of
            // this one. The label methods run last because they insert into LIB_CTL_MT2A, which
            // exists only once its CREATE has run.
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);

                //suppression et création de la table RES_CTL_MT2A
                o.doREQ_ACT("DROP TABLE RES_CTL_MT2A");
                // NOSEQ is TEXT(10), like NOSEQ in every work table built later. The IN lists and
                // joins on it therefore compare text with text.
                o.doREQ_ACT("CREATE TABLE RES_CTL_MT2A (NOTEST INTEGER, NOSEQ TEXT(10))");
                // Both result columns get indexes because many later DELETE statements filter
                // RES_CTL_MT2A by NOTEST together with a NOSEQ IN subquery.
                o.doREQ_ACT("CREATE INDEX id21 ON RES_CTL_MT2A(NOTEST)");
                o.doREQ_ACT("CREATE INDEX id22 ON RES_CTL_MT2A(NOSEQ)");

                //suppression et création de la table LIB_CTL_MT2A
                o.doREQ_ACT("DROP TABLE LIB_CTL_MT2A");
                o.doREQ_ACT("CREATE TABLE LIB_CTL_MT2A (NOTEST INTEGER, LIBELLE TEXT(255))");

                //suppression et création de la table SYNTH_CTL_MT2A
                o.doREQ_ACT("DROP TABLE SYNTH_CTL_MT2A");
                // EFF is filled by PostProcess with Count values and with 0 for each label that
                // has no result.
                o.doREQ_ACT("CREATE TABLE SYNTH_CTL_MT2A (NOTEST INTEGER, EFF LONG)");

                //Initialisation de la table LIB_CTL_MT2A
                InitLibTest();

                //Initialisation des libelles pour ACE
                InitLibTestACE();

            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }
        /// <summary>
        /// Splits the ACE stays out of the main tables. A NOSEQ is chosen by its INFO_RSFB lines
        /// (ATU, FFM, SE1 to SE4, FSD, VDE) or its INFO_RSFC lines (FSD, VDE). Its rows are copied
        /// into INFO_RSFB_ACE, INFO_RSFC_ACE and INFO_RSFA_ACE, then deleted from the source
        /// tables. ACE_NOSEQ lists every chosen NOSEQ so Process can drop them from tests 2 and 11.
        /// This must run after Preprocess and before Process and ProcessACE.
        /// </summary>
        void PreprocessACE()
        {
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);

                //suppression des tables en cas d'existance
                o.doREQ_ACT("DROP TABLE ACE_NOSEQ");
                // ACE_NOSEQ_B collects NOSEQs found through INFO_RSFB and ACE_NOSEQ_C those found
                // through INFO_RSFC. ACE_NOSEQ merges both. All three start empty on each run.
                o.doREQ_ACT("CREATE TABLE ACE_NOSEQ (NOSEQ TEXT(10))");
                o.doREQ_ACT("CREATE INDEX id23 ON ACE_NOSEQ(NOSEQ)");
                o.doREQ_ACT("DROP TABLE ACE_NOSEQ_B");
                o.doREQ_ACT("CREATE TABLE ACE_NOSEQ_B (NOSEQ TEXT(10))");
                o.doREQ_ACT("CREATE INDEX id24 ON ACE_NOSEQ_B(NOSEQ)");
                o.doREQ_ACT("DROP TABLE ACE_NOSEQ_C");
                o.doREQ_ACT("CREATE TABLE ACE_NOSEQ_C (NOSEQ TEXT(10))");
                o.doREQ_ACT("CREATE INDEX id25 ON ACE_NOSEQ_C(NOSEQ)");

                //création table contenant les NOSEQ RSFB
                o.doREQ_ACT(@"INSERT INTO ACE_NOSEQ_B SELECT DISTINCT NOSEQ FROM INFO_RSFB 
                                WHERE INFO_RSFB.code IN ('ATU','FFM','SE1','SE2','SE3','SE4','FSD','VDE')");
                // Removes a NOSEQ when any of its FSD lines has an exit before June 2009. For
                // example, ANNEESOR 2009 with MOISOR 05 is removed, 2008 with 12 is removed, and
                // 2009 with 06 is kept. The test is per NOSEQ, so one early FSD line takes the
                // whole stay out even if it also has ATU or FFM lines, and its lines then stay in
                // INFO_RSFB.
                o.doREQ_ACT(@"DELETE FROM ACE_NOSEQ_B where NOSEQ in (
                                SELECT DISTINCT INFO_RSFB.NOSEQ FROM INFO_RSFB WHERE INFO_RSFB.code ='FSD' 
                                And ((CInt(INFO_RSFB.ANNEESOR) = 2009 And CInt(INFO_RSFB.MOISOR) < 6) Or (CInt(INFO_RSFB.ANNEESOR) < 2009)) )");
                o.doREQ_ACT("DROP TABLE INFO_RSFB_ACE");
                // The columns here must line up with INFO_RSFB's, because the copy below uses
                // SELECT * without a column list.
                o.doREQ_ACT(@"CREATE TABLE INFO_RSFB_ACE(NOINDEX TEXT(10),NATOP TEXT(1),NOSEQ TEXT(10),
                                NOFACT TEXT(3),ANNEESOR TEXT(4),MOISOR TEXT(2),CODE TEXT(5),QTE TEXT(3),COEF TEXT(5),
                                COEF_MCO TEXT(5),PU TEXT(7),MNT_BR TEXT(8),GHS TEXT(4))");
                o.doREQ_ACT(@"INSERT INTO INFO_RSFB_ACE SELECT * FROM INFO_RSFB 
                                WHERE INFO_RSFB.NOSEQ IN (SELECT NOSEQ FROM ACE_NOSEQ_B)");
                // The delete comes after the copy, so the rows are kept in INFO_RSFB_ACE. From
                // here on INFO_RSFB holds no line of a moved NOSEQ, and the non-ACE tests in
                // Process cannot flag it through INFO_RSFB.
                o.doREQ_ACT(@"DELETE * FROM INFO_RSFB WHERE NOSEQ IN (SELECT NOSEQ FROM INFO_RSFB_ACE)");

                //création table contenant les NOSEQ RSFC
                o.doREQ_ACT(@"INSERT INTO ACE_NOSEQ_C SELECT DISTINCT NOSEQ FROM INFO_RSFC 
                                WHERE INFO_RSFC.code IN ('FSD','VDE')");
                // Same June 2009 cutoff for FSD lines, applied to the NOSEQs chosen through
                // INFO_RSFC.
                o.doREQ_ACT(@"DELETE FROM ACE_NOSEQ_C where NOSEQ in 
                            (SELECT DISTINCT INFO_RSFC.NOSEQ FROM INFO_RSFC WHERE INFO_RSFC.code ='FSD' 
                            And ((CInt(INFO_RSFC.ANNEESOR) = 2009 And CInt(INFO_RSFC.MOISOR) < 6) Or (CInt(INFO_RSFC.ANNEESOR) < 2009)) )");
                o.doREQ_ACT("DROP TABLE INFO_RSFC_ACE");
                // Lines up with INFO_RSFC's columns for the SELECT * copy that follows.
                o.doREQ_ACT(@"CREATE TABLE INFO_RSFC_ACE(NOINDEX TEXT(10),NATOP TEXT(1),NOSEQ TEXT(10),NOFACT TEXT(3),
                                ANNEESOR TEXT(4),MOISOR TEXT(2),CODE TEXT(5),QTE TEXT(2),COEF TEXT(6),PU TEXT(7),MNT_BR TEXT(7))");
                o.doREQ_ACT(@"INSERT INTO INFO_RSFC_ACE SELECT * FROM INFO_RSFC WHERE INFO_RSFC.NOSEQ IN 
                                (SELECT NOSEQ FROM ACE_NOSEQ_C)");
                o.doREQ_ACT(@"DELETE * FROM INFO_RSFC WHERE NOSEQ IN (SELECT NOSEQ FROM INFO_RSFC_ACE)");

                //création table contenant les NOSEQ
                o.doREQ_ACT(@"INSERT INTO ACE_NOSEQ SELECT DISTINCT NOSEQ FROM ACE_NOSEQ_B 
                                WHERE ACE_NOSEQ_B.NOSEQ NOT IN (SELECT ACE_NOSEQ_C.NOSEQ FROM ACE_NOSEQ_C)");
                // The previous insert skipped every NOSEQ also in ACE_NOSEQ_C. This one adds all
                // of ACE_NOSEQ_C, so a NOSEQ found in both lists is stored once.
                o.doREQ_ACT(@"INSERT INTO ACE_NOSEQ SELECT DISTINCT ACE_NOSEQ_C.NOSEQ FROM ACE_NOSEQ_C");

                //création table contenant les infos RSFA ACE
                o.doREQ_ACT("DROP TABLE INFO_RSFA_ACE");
                // Holds twelve named columns, the four keys plus eight totals, listed one by one
                // in the copy below.
                o.doREQ_ACT(@"CREATE TABLE INFO_RSFA_ACE(NOINDEX TEXT(10),NOSEQ TEXT(10),NOFACT TEXT(3),NATOP TEXT(1),
                            TOTAL_BR_PH TEXT(8),TOTAL_MR_PH TEXT(8),TOTAL_HON_FACT TEXT(8),TOTAL_HON_MR TEXT(8),
                            TOTAL_PART_ASS_AVT_OC TEXT(8),TOTAL_MR_OC_PH TEXT(8),TOTAL_MR_OC_HON TEXT(8),TOTAL_FACT_PH TEXT(8))");
                // INFO_RSFA rows are chosen by joining with INFO_RSFB_ACE, not INFO_RSFC_ACE. A
                // NOSEQ chosen only through INFO_RSFC therefore keeps its INFO_RSFA rows in the
                // main table.
                o.doREQ_ACT(@"INSERT INTO INFO_RSFA_ACE SELECT INFO_RSFA.NOINDEX, INFO_RSFA.NOSEQ, INFO_RSFA.NOFACT,
                                INFO_RSFA.NATOP,INFO_RSFA.TOTAL_BR_PH,INFO_RSFA.TOTAL_MR_PH,INFO_RSFA.TOTAL_HON_FACT,
                                INFO_RSFA.TOTAL_HON_MR,INFO_RSFA.TOTAL_PART_ASS_AVT_OC,INFO_RSFA.TOTAL_MR_OC_PH,
                                INFO_RSFA.TOTAL_MR_OC_HON,INFO_RSFA.TOTAL_FACT_PH 
                                FROM INFO_RSFA,INFO_RSFB_ACE WHERE INFO_RSFA.NOSEQ=INFO_RSFB_ACE.NOSEQ");
                // After this, INFO_RSFA holds no row for any NOSEQ of INFO_RSFB_ACE. That keeps
                // moved stays out of test 1 and Process_T8, which read INFO_RSFA.
                o.doREQ_ACT(@"DELETE * FROM INFO_RSFA WHERE NOSEQ IN (SELECT NOSEQ FROM INFO_RSFB_ACE)");

                //création d'index sur ces tables
                o.doREQ_ACT(@"CREATE INDEX id14 ON INFO_RSFA_ACE(NOSEQ)");
                o.doREQ_ACT(@"CREATE INDEX id15 ON INFO_RSFA_ACE(NOFACT)");
                o.doREQ_ACT(@"CREATE INDEX id16 ON INFO_RSFA_ACE(NATOP)");
                o.doREQ_ACT(@"CREATE INDEX id17 ON INFO_RSFB_ACE(NOSEQ)");
                o.doREQ_ACT(@"CREATE INDEX id18 ON INFO_RSFB_ACE(NOFACT)");
                o.doREQ_ACT(@"CREATE INDEX id19 ON INFO_RSFB_ACE(CODE)");
                o.doREQ_ACT(@"CREATE INDEX id20 ON INFO_RSFB_ACE(GHS)");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }
        #endregion

        #region "Modules de test"

        //Test T8 : Avoir et factures simultanés
        void Process_T8()
        {
            // Computes test 8 through a chain of work tables, each dropped, rebuilt and dropped
            // again at the end. A NOSEQ is flagged when a NATOP '5' INFO_RSFA total has no row of
            // another nature with the same TOTAL_BR_PH (TOT and TOT2, merged in TOT3). A stay that
            // passes that check is still flagged when its GHS lines have a NATOP '1' count minus
            // NATOP '5' count other than 1 (FLAG5B).
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);

                //suppression des tables pendant leur nécessité
                o.doREQ_ACT("DROP TABLE T1");
                o.doREQ_ACT("CREATE TABLE T1(NOSEQ TEXT(10),NATOP2 TEXT(1),MNT_TOT2 LONG)");
                // T1 holds each distinct NATOP '5' total of every NOSEQ that also has INFO_RSFB
                // lines. CLng turns the text total into a LONG so later comparisons are numeric. A
                // stay with two '5' rows of different totals gives two T1 rows, which T2 relies
                // on.
                o.doREQ_ACT(@"INSERT INTO T1 SELECT DISTINCT INFO_RSFB.NOSEQ, INFO_RSFA.NATOP AS NATOP2,
                                Clng(TOTAL_BR_PH) AS MNT_TOT2 FROM INFO_RSFB, INFO_RSFA 
                                WHERE INFO_RSFB.NOSEQ=INFO_RSFA.NOSEQ AND INFO_RSFA.NATOP='5'");

                o.doREQ_ACT("DROP TABLE AN1");
                o.doREQ_ACT("CREATE TABLE AN1(NOINDEX TEXT(10),NOSEQ TEXT(10),NOFACT TEXT(3),NATOP TEXT(1),MNT_TOT LONG)");
                // AN1 copies every INFO_RSFA row, of any nature, of each NOSEQ that has at least
                // one NATOP '5' row. The next steps can then compare the '5' totals with the other
                // rows of the same stay.
                o.doREQ_ACT(@"INSERT INTO AN1 SELECT NOINDEX,NOSEQ,NOFACT,NATOP,Clng(TOTAL_BR_PH) AS MNT_TOT 
                                FROM INFO_RSFA WHERE NOSEQ IN (SELECT DISTINCT NOSEQ FROM INFO_RSFA WHERE NATOP='5')");

                o.doREQ_ACT("DROP TABLE TOT");
                o.doREQ_ACT("CREATE TABLE TOT(NOSEQ TEXT(10))");
                // Every NOSEQ in T1 has a NATOP '5' row and so is also in AN1. The join therefore
                // keeps T1's stays, one row each.
                o.doREQ_ACT("INSERT INTO TOT SELECT DISTINCT T1.NOSEQ FROM T1, AN1 WHERE T1.NOSEQ=AN1.NOSEQ");
                // Keeps in TOT only stays where no row of another nature matches a '5' total. A
                // NATOP '1' row of 12000 against a '5' row of 12000 removes the stay; 12000
                // against 11000 keeps it. One matching pair removes the stay even if it has other
                // unmatched '5' totals, which T2 and TOT2 then re-check.
                o.doREQ_ACT(@"DELETE * FROM TOT WHERE NOSEQ IN 
                            (SELECT T1.NOSEQ FROM T1, AN1 WHERE T1.NOSEQ=AN1.NOSEQ AND NATOP<>'5' AND MNT_TOT=MNT_TOT2)");

                o.doREQ_ACT("DROP TABLE T2");
                o.doREQ_ACT("CREATE TABLE T2(NOSEQ TEXT(10),NATOP2 TEXT(1),MNT_TOT2 LONG)");
                // T2 keeps only stays with more than one distinct '5' total in T1, for example
                // reversals of 12000 and 8000 on the same NOSEQ.
                o.doREQ_ACT(@"INSERT INTO T2 SELECT NOSEQ,NATOP2,MNT_TOT2 FROM T1 WHERE NOSEQ IN 
                                (SELECT NOSEQ  FROM T1 GROUP BY NOSEQ  HAVING COUNT(*)>1)");

                o.doREQ_ACT("DROP TABLE AN2");
                o.doREQ_ACT("CREATE TABLE AN2(NOSEQ TEXT(10),NATOP TEXT(1),MNT_TOT LONG)");
                // AN2 lists the distinct NATOP '1' totals of those stays, to be matched against
                // the '5' totals.
                o.doREQ_ACT(@"INSERT INTO AN2 SELECT DISTINCT T2.NOSEQ, NATOP, CLng(TOTAL_BR_PH) AS MNT_TOT 
                                FROM INFO_RSFA,T2 WHERE NATOP='1' AND INFO_RSFA.NOSEQ=T2.NOSEQ");

                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10),MNT_TOT2 LONG)");
                o.doREQ_ACT("INSERT INTO TOT2 SELECT DISTINCT NOSEQ, MNT_TOT2 FROM T2");
                // Removes each (NOSEQ, '5' total) pair that a '1' total of the same stay equals,
                // comparing the text NOSEQ followed by CStr of the amount. NOSEQ '0000000042' with
                // 12000 gives '000000004212000'. A stay left in TOT2 has at least one '5' total
                // with no equal '1' total.
                o.doREQ_ACT("DELETE * FROM TOT2 WHERE NOSEQ+Cstr(MNT_TOT2) IN (SELECT NOSEQ+CStr(MNT_TOT) FROM AN2)");

                o.doREQ_ACT("DROP TABLE TOT3");
                o.doREQ_ACT("CREATE TABLE TOT3(NOSEQ TEXT(10))");
                // TOT3 merges both findings. UNION already removes duplicates, and the outer
                // DISTINCT keeps one row per NOSEQ.
                o.doREQ_ACT("INSERT INTO TOT3 SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT UNION SELECT NOSEQ FROM TOT2)");


                o.doREQ_ACT("DROP TABLE A1");
                o.doREQ_ACT("CREATE TABLE A1(NOSEQ TEXT(10))");
                // A1 starts from every NOSEQ with a NATOP '5' row; the next delete removes those
                // already in TOT3. FLAG5B therefore looks only at stays whose totals all matched.
                o.doREQ_ACT("INSERT INTO A1 SELECT DISTINCT NOSEQ FROM INFO_RSFA WHERE NATOP='5'");
                o.doREQ_ACT("DELETE * FROM A1 WHERE NOSEQ IN (SELECT NOSEQ FROM TOT3)");

                o.doREQ_ACT("DROP TABLE FLAG5B");
                o.doREQ_ACT("CREATE TABLE FLAG5B(NOSEQ TEXT(10),DIFF INTEGER)");
                // For each such stay, counts GHS lines with NATOP '1' minus those with NATOP '5'
                // and keeps the stay when the result is not 1. Two '1' lines and one '5' line give
                // 1 and pass; one of each gives 0 and is flagged. A stay in A1 without any GHS
                // line forms no group and is never flagged here.
                o.doREQ_ACT(@"INSERT INTO FLAG5B SELECT DISTINCT INFO_RSFB.NOSEQ,
                (SUM(IIF(NATOP='1',1,0))-SUM(IIF(NATOP='5',1,0))) AS DIFF FROM  INFO_RSFB,A1 
                WHERE  INFO_RSFB.NOSEQ=A1.NOSEQ AND CODE='GHS' 
                GROUP BY INFO_RSFB.NOSEQ HAVING (SUM(IIF(NATOP='1',1,0))-SUM(IIF(NATOP='5',1,0))) <> 1");

                // Writes code 8 once for each NOSEQ found by either route.
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 8 AS NOTEST,NOSEQ FROM 
                        (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT3 UNION SELECT NOSEQ FROM FLAG5B))");

                // The drops free names like T1 and TOT2. Process_103, Process_T911 and
                // Process_T11ToT13 build their own tables under those names, some with other
                // columns.
                o.doREQ_ACT("DROP TABLE T1");
                o.doREQ_ACT("DROP TABLE AN1");
                o.doREQ_ACT("DROP TABLE TOT");
                o.doREQ_ACT("DROP TABLE T2");
                o.doREQ_ACT("DROP TABLE AN2");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("DROP TABLE TOT3");
                o.doREQ_ACT("DROP TABLE A1");
                o.doREQ_ACT("DROP TABLE FLAG5B");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }

        //Test T103 : Avoir et factures simultanés - gestion ACE
        void Process_103()
        {
            // Repeats the Process_T8 chain step for step on INFO_RSFA_ACE and INFO_RSFB_ACE and
            // writes code 103, so only stays moved by PreprocessACE take part. It reuses the
            // work-table names T1, AN1, TOT, T2, AN2, TOT2, TOT3, A1 and FLAG5B, which Process_T8
            // dropped before and this method drops again.
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);

                //suppression des tables pendant leur nécessité
                o.doREQ_ACT("DROP TABLE T1");
                o.doREQ_ACT("CREATE TABLE T1(NOSEQ TEXT(10),NATOP2 TEXT(1),MNT_TOT2 LONG)");
                o.doREQ_ACT(@"INSERT INTO T1 SELECT DISTINCT INFO_RSFB_ACE.NOSEQ, INFO_RSFA_ACE.NATOP AS NATOP2,Clng(TOTAL_BR_PH) AS MNT_TOT2 
                                FROM INFO_RSFB_ACE, INFO_RSFA_ACE WHERE INFO_RSFB_ACE.NOSEQ=INFO_RSFA_ACE.NOSEQ AND INFO_RSFA_ACE.NATOP='5'");

                o.doREQ_ACT("DROP TABLE AN1");
                o.doREQ_ACT("CREATE TABLE AN1(NOINDEX TEXT(10),NOSEQ TEXT(10),NOFACT TEXT(3),NATOP TEXT(1),MNT_TOT LONG)");
                o.doREQ_ACT(@"INSERT INTO AN1 SELECT NOINDEX,NOSEQ,NOFACT,NATOP,Clng(TOTAL_BR_PH) AS MNT_TOT 
                                FROM INFO_RSFA_ACE WHERE NOSEQ IN (SELECT DISTINCT NOSEQ FROM INFO_RSFA_ACE WHERE NATOP='5')");

                o.doREQ_ACT("DROP TABLE TOT");
                o.doREQ_ACT("CREATE TABLE TOT(NOSEQ TEXT(10))");
                o.doREQ_ACT("INSERT INTO TOT SELECT DISTINCT T1.NOSEQ FROM T1, AN1 WHERE T1.NOSEQ=AN1.NOSEQ");
                o.doREQ_ACT(@"DELETE * FROM TOT WHERE NOSEQ IN 
                                (SELECT T1.NOSEQ FROM T1, AN1 WHERE T1.NOSEQ=AN1.NOSEQ AND NATOP<>'5' AND MNT_TOT=MNT_TOT2)");

                o.doREQ_ACT("DROP TABLE T2");
                o.doREQ_ACT("CREATE TABLE T2(NOSEQ TEXT(10),NATOP2 TEXT(1),MNT_TOT2 LONG)");
                o.doREQ_ACT(@"INSERT INTO T2 SELECT NOSEQ,NATOP2,MNT_TOT2 FROM T1 
                                WHERE NOSEQ IN (SELECT NOSEQ  FROM T1 GROUP BY NOSEQ  HAVING COUNT(*)>1)");

                o.doREQ_ACT("DROP TABLE AN2");
                o.doREQ_ACT("CREATE TABLE AN2(NOSEQ TEXT(10),NATOP TEXT(1),MNT_TOT LONG)");
                o.doREQ_ACT(@"INSERT INTO AN2 SELECT DISTINCT T2.NOSEQ, NATOP, CLng(TOTAL_BR_PH) AS MNT_TOT 
                                FROM INFO_RSFA_ACE,T2 WHERE NATOP='1' AND INFO_RSFA_ACE.NOSEQ=T2.NOSEQ");

                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10),MNT_TOT2 LONG)");
                o.doREQ_ACT("INSERT INTO TOT2 SELECT DISTINCT NOSEQ, MNT_TOT2 FROM T2");
                o.doREQ_ACT("DELETE * FROM TOT2 WHERE NOSEQ+Cstr(MNT_TOT2) IN (SELECT NOSEQ+CStr(MNT_TOT) FROM AN2)");

                o.doREQ_ACT("DROP TABLE TOT3");
                o.doREQ_ACT("CREATE TABLE TOT3(NOSEQ TEXT(10))");
                o.doREQ_ACT("INSERT INTO TOT3 SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT UNION SELECT NOSEQ FROM TOT2)");


                o.doREQ_ACT("DROP TABLE A1");
                o.doREQ_ACT("CREATE TABLE A1(NOSEQ TEXT(10))");
                o.doREQ_ACT("INSERT INTO A1 SELECT DISTINCT NOSEQ FROM INFO_RSFA_ACE WHERE NATOP='5'");
                o.doREQ_ACT("DELETE * FROM A1 WHERE NOSEQ IN (SELECT NOSEQ FROM TOT3)");

                o.doREQ_ACT("DROP TABLE FLAG5B");
                o.doREQ_ACT("CREATE TABLE FLAG5B(NOSEQ TEXT(10),DIFF INTEGER)");
                o.doREQ_ACT(@"INSERT INTO FLAG5B SELECT DISTINCT INFO_RSFB_ACE.NOSEQ,
                                (SUM(IIF(NATOP='1',1,0))-SUM(IIF(NATOP='5',1,0))) AS DIFF 
                                FROM  INFO_RSFB_ACE,A1 WHERE  INFO_RSFB_ACE.NOSEQ=A1.NOSEQ AND CODE='GHS' 
                                GROUP BY INFO_RSFB_ACE.NOSEQ HAVING (SUM(IIF(NATOP='1',1,0))-SUM(IIF(NATOP='5',1,0))) <> 1");

                // Code 103 gets no follow-up delete here. Tests 104 and later in ProcessACE drop
                // their own rows for stays that already hold 103.
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 103 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT3 UNION SELECT NOSEQ FROM FLAG5B))");

                o.doREQ_ACT("DROP TABLE T1");
                o.doREQ_ACT("DROP TABLE AN1");
                o.doREQ_ACT("DROP TABLE TOT");
                o.doREQ_ACT("DROP TABLE T2");
                o.doREQ_ACT("DROP TABLE AN2");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("DROP TABLE TOT3");
                o.doREQ_ACT("DROP TABLE A1");
                o.doREQ_ACT("DROP TABLE FLAG5B");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }
        #region "V10 et tarifs"
        //V10 et les tests 11,12,13
        void Process_T11ToT13()
        {
            // Runs tests 11, 12 and 13 on GHS lines of stays whose INFO_RSA.sejxinf is '0'. Exits
            // before March 2010 go to RSFB1 and are checked against TarifAnneeN_1; later exits go
            // to RSFB2 and are checked against TarifAnneeN. After each code, stays already holding
            // a lower code lose the new one, so a stay keeps the first of 11, 12, 13 it fails.
            // Codes 1 to 10 and ACE_NOSEQ must exist first.
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);
                //création de la table RSFB1
                o.doREQ_ACT("DROP TABLE RSFB1");
                o.doREQ_ACT(@"CREATE TABLE RSFB1(NOSEQ TEXT(10),GHS TEXT(4),PU_CALC DOUBLE,QTE_CALC LONG,COEF_CALC DOUBLE,
                                COEF_MCO_CALC DOUBLE,MNT_BR_CALC DOUBLE)");
                // Text fields become numbers with implied decimals. PU '0125050' becomes 1250.5,
                // COEF '100' becomes 1, COEF_MCO '09950' becomes 0.995, and MNT_BR '00124450'
                // becomes 1244.5. Exits before March 2010 land here: ANNEESOR 2010 with MOISOR 02
                // goes to RSFB1, while 2010 with 03 goes to RSFB2. DISTINCT merges identical GHS
                // lines of one stay.
                o.doREQ_ACT(@"INSERT INTO RSFB1 SELECT DISTINCT INFO_RSFB.NOSEQ,INFO_RSFB.GHS,(CLng(PU)/100) AS PU_CALC, 
                                CLng(QTE) AS QTE_CALC, (CLng(COEF)/100) AS COEF_CALC,(CLng(COEF_MCO)/10000) AS COEF_MCO_CALC, 
                                (CLng(MNT_BR)/100) AS MNT_BR_CALC FROM INFO_RSFB,INFO_RSA 
                                WHERE CODE='GHS' AND INFO_RSA.NOSEQ=INFO_RSFB.NOSEQ  AND INFO_RSA.sejxinf = '0'
                                And ((CInt(INFO_RSA.ANNEESOR) = 2010 And CInt(INFO_RSA.MOISOR) < 3) Or (CInt(INFO_RSA.ANNEESOR) < 2010) )");

                //création de la table RSFB2
                o.doREQ_ACT("DROP TABLE RSFB2");
                o.doREQ_ACT(@"CREATE TABLE RSFB2(NOSEQ TEXT(10),GHS TEXT(4),PU_CALC DOUBLE,QTE_CALC LONG,COEF_CALC DOUBLE,
                                COEF_MCO_CALC DOUBLE,MNT_BR_CALC DOUBLE)");
                // The two date filters are exact complements, so each qualifying line lands in
                // exactly one of RSFB1 and RSFB2.
                o.doREQ_ACT(@"INSERT INTO RSFB2 SELECT DISTINCT INFO_RSFB.NOSEQ,INFO_RSFB.GHS,(CLng(PU)/100) AS PU_CALC, 
                                CLng(QTE) AS QTE_CALC, (CLng(COEF)/100) AS COEF_CALC,(CLng(COEF_MCO)/10000) AS COEF_MCO_CALC, 
                                (CLng(MNT_BR)/100) AS MNT_BR_CALC FROM INFO_RSFB,INFO_RSA 
                                WHERE CODE='GHS' AND INFO_RSA.NOSEQ=INFO_RSFB.NOSEQ  AND INFO_RSA.sejxinf = '0'
                                And ((CInt(INFO_RSA.ANNEESOR) = 2010 And CInt(INFO_RSA.MOISOR) >= 3) Or (CInt(INFO_RSA.ANNEESOR) > 2010))");

                //-------------------
                //Valorisation V10
                //-------------------

                //Teste 11 : Valorisation V10 - test code GHS
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                o.doREQ_ACT("INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1");
                // A NOSEQ leaves TOT1 as soon as one of its GHS codes is found in TarifAnneeN_1.
                // Only stays with no known GHS at all stay flagged.
                o.doREQ_ACT("DELETE * FROM TOT1 WHERE NOSEQ IN (SELECT NOSEQ FROM RSFB1,TarifAnneeN_1 WHERE TarifAnneeN_1.GHS =RSFB1.GHS)");
                o.doREQ_ACT("INSERT INTO RES_CTL_MT2A SELECT 11 AS NOTEST,NOSEQ FROM (SELECT DISTINCT NOSEQ FROM TOT1)");

                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT("INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2");
                o.doREQ_ACT("DELETE * FROM TOT2 WHERE NOSEQ IN (SELECT NOSEQ FROM RSFB2,TarifAnneeN WHERE TarifAnneeN.GHS =RSFB2.GHS)");
                // The LEFT JOIN with IS NULL adds only NOSEQs not already written from TOT1. A
                // NOSEQ in both lists gets one code-11 row.
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 11 AS NOTEST,NOSEQ FROM 
                            (SELECT DISTINCT TOT2.NOSEQ FROM TOT2 LEFT JOIN TOT1 ON TOT2.NOSEQ=TOT1.NOSEQ WHERE TOT1.NOSEQ IS NULL)");


                //ne doit retenir que les séjours non EXB
                o.doREQ_ACT(@"Delete from RES_CTL_MT2A where RES_CTL_MT2A.notest=11 
                                and RES_CTL_MT2A.noseq in(select noseq from info_rsa where sejxinf <> '0')");

                // A stay that already holds a code from 1 to 10 keeps only that code. Code 911 is
                // not below 11, so it does not block code 11.
                o.doREQ_ACT("DELETE * FROM RES_CTL_MT2A WHERE NOTEST=11 AND NOSEQ IN \r\n" +
                                "(SELECT RES_CTL_MT2A.NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<11 )");

                //retraiter les séjours en ACE
                o.doREQ_ACT("DELETE * FROM RES_CTL_MT2A WHERE NOTEST=11 AND NOSEQ IN (SELECT NOSEQ FROM ACE_NOSEQ)");

                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");

                //Teste 12 : valorisation V10 - test PU différent du PU attendu
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                // Both sides are rounded to cents before comparing. PU 1250.5 against TARIF
                // 1250.499 passes, since both round to 1250.50; against 1250.49 it is flagged.
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1, TarifAnneeN_1 
                                WHERE TarifAnneeN_1.GHS =RSFB1.GHS AND ROUND(TARIF,2)<>ROUND (PU_CALC,2) ");

                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2, TarifAnneeN 
                                WHERE TarifAnneeN.GHS =RSFB2.GHS AND ROUND(TARIF,2)<>ROUND (PU_CALC,2) ");
                // UNION merges NOSEQs found in both periods, so each gets one code-12 row.
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 12 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 UNION SELECT NOSEQ FROM TOT2))");

                //ne doit retenir que les séjours non EXB
                o.doREQ_ACT(@"Delete from RES_CTL_MT2A where RES_CTL_MT2A.notest=12 
                                and RES_CTL_MT2A.noseq in(select noseq from info_rsa where sejxinf <> '0')");
                o.doREQ_ACT("DELETE * FROM RES_CTL_MT2A WHERE NOTEST=12 AND NOSEQ IN \r\n" +
                                "(SELECT RES_CTL_MT2A.NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<12 )");

                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");

                //Test 13 : valorisation V10 - test BR montant différent de ce qui est attendu
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                // The expected BR is TARIF*QTE_CALC*COEF_CALC*COEF_MCO_CALC with up to 1 of slack.
                // TARIF 1000, QTE 1, COEF 1 and COEF_MCO 0.995 give 995: a billed 995.50 passes
                // and 997 is flagged.
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1, TarifAnneeN_1 
                                WHERE TarifAnneeN_1.GHS=RSFB1.GHS AND ABS(MNT_BR_CALC-TARIF*QTE_CALC*COEF_CALC*COEF_MCO_CALC)>1");

                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2,TarifAnneeN 
                                WHERE TarifAnneeN.GHS=RSFB2.GHS AND ABS(MNT_BR_CALC-TARIF*QTE_CALC*COEF_CALC*COEF_MCO_CALC)>1");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 13 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 UNION SELECT NOSEQ FROM TOT2))");

                //ne doit retenir que les séjours non EXB
                o.doREQ_ACT(@"Delete from RES_CTL_MT2A where RES_CTL_MT2A.notest=13 
                                and RES_CTL_MT2A.noseq in(select noseq from info_rsa where sejxinf <> '0')");
                // Drops code 13 for stays already flagged 1 to 12, including those just flagged 11
                // or 12.
                o.doREQ_ACT("DELETE * FROM RES_CTL_MT2A WHERE NOTEST=13 AND NOSEQ IN \r\n" +
                                "(SELECT RES_CTL_MT2A.NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<13 )");

                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");

                // RSFB1 and RSFB2 must be gone before Process_T107To122 recreates tables with the
                // same names but a CODE column in place of GHS.
                o.doREQ_ACT("DROP TABLE RSFB1");
                o.doREQ_ACT("DROP TABLE RSFB2");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }

        //EXB et les tests 16,17,18 et 19
        void Process_T15To20()
        {
            // Computes codes 16, 18 and 20 from GHS lines whose GHS equals INFO_RSA.GHS and whose
            // INFO_RSFA nature is not '5'. RSFEXB1/2 hold stays with an INFO_RSFI row;
            // RSFNonEXB1/2 hold every stay with nonzero SEJXINF. EXB and NonEXB pair each stay's
            // expected and billed amounts, and ProblemExb keeps one code per NOSEQ. Codes 11 to 13
            // are then cleared for those stays, so this must follow Process_T11ToT13.
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);


                //création de la table RSFEXB1
                o.doREQ_ACT("DROP TABLE RSFEXB1");
                o.doREQ_ACT(@"CREATE TABLE RSFEXB1(NOSEQ TEXT(10),GHS TEXT(4),QTE_CALC LONG,COEF_CALC DOUBLE,COEF_MCO_CALC DOUBLE,
                                MNT_BR_CALC DOUBLE)");
                // A line qualifies when INFO_RSA.SEJXINF is not '0' or INFO_RSFI.FIN_SEJOUR is
                // 'B'. A stay with SEJXINF '0' can still enter through FIN_SEJOUR 'B', and those
                // are the stays the last two code-20 inserts pick up. The March 2010 split matches
                // Process_T11ToT13.
                o.doREQ_ACT(@"INSERT INTO RSFEXB1 SELECT DISTINCT INFO_RSFI.NOSEQ,INFO_RSFB.GHS, CLng(QTE) AS QTE_CALC, 
                            (CLng(COEF)/100) AS COEF_CALC,(CLng(COEF_MCO)/10000) AS COEF_MCO_CALC, (CLng(MNT_BR)/100) AS MNT_BR_CALC 
                            FROM INFO_RSFI,INFO_RSFB,INFO_RSFA,INFO_RSA 
                            WHERE INFO_RSFA.NATOP<>'5' and INFO_RSFB.CODE='GHS' 
                            AND INFO_RSA.NOSEQ=INFO_RSFB.NOSEQ AND INFO_RSA.GHS=INFO_RSFB.GHS   
                            AND  INFO_RSfA.NOSEQ=INFO_RSFI.NOSEQ AND INFO_RSFB.NOSEQ=INFO_RSfA.NOSEQ 
                            And (INFO_RSA.SEJXINF <> '0' OR INFO_RSFI.FIN_SEJOUR='B') 
                            And ((CInt(INFO_RSA.ANNEESOR) = 2010 And CInt(INFO_RSA.MOISOR) < 3) Or (CInt(INFO_RSA.ANNEESOR) < 2010) )");

                //création de la table RSFEXB2
                o.doREQ_ACT("DROP TABLE RSFEXB2");
                o.doREQ_ACT(@"CREATE TABLE RSFEXB2(NOSEQ TEXT(10),GHS TEXT(4),QTE_CALC LONG,COEF_CALC DOUBLE,COEF_MCO_CALC DOUBLE,
                                MNT_BR_CALC DOUBLE)");
                o.doREQ_ACT(@"INSERT INTO RSFEXB2 SELECT DISTINCT INFO_RSFI.NOSEQ,INFO_RSFB.GHS, CLng(QTE) AS QTE_CALC, 
                            (CLng(COEF)/100) AS COEF_CALC,(CLng(COEF_MCO)/10000) AS COEF_MCO_CALC, (CLng(MNT_BR)/100) AS MNT_BR_CALC 
                            FROM INFO_RSFI,INFO_RSFB,INFO_RSFA,INFO_RSA 
                            WHERE INFO_RSFA.NATOP<>'5' and INFO_RSFB.CODE='GHS' 
                            AND INFO_RSA.NOSEQ=INFO_RSFB.NOSEQ AND INFO_RSA.GHS=INFO_RSFB.GHS   
                            AND  INFO_RSfA.NOSEQ=INFO_RSFI.NOSEQ AND INFO_RSFB.NOSEQ=INFO_RSfA.NOSEQ 
                            And (INFO_RSA.SEJXINF <> '0' OR INFO_RSFI.FIN_SEJOUR='B') 
                            And ((CInt(INFO_RSA.ANNEESOR) = 2010 And CInt(INFO_RSA.MOISOR) >= 3) Or (CInt(INFO_RSA.ANNEESOR) > 2010))");


                //création table EXB contenant la valorisation attendue
                o.doREQ_ACT("DROP TABLE EXB");
                o.doREQ_ACT("CREATE TABLE EXB(NOSEQ TEXT(10), MNT_BR_OK DOUBLE , MNT_BR2 DOUBLE)");
                // For SEJXINF '1', the flat FORFAITEXB is taken off TARIF before the coefficients:
                // TARIF 2000, FORFAITEXB 300 and unit QTE, COEF and COEF_MCO give 1700. MNT_BR2 is
                // the billed amount made positive, so a line billed at -1700 also matches.
                o.doREQ_ACT(@"INSERT INTO EXB SELECT DISTINCT r.NOSEQ , 
                            (TARIF-FORFAITEXB)*QTE_CALC*COEF_CALC*COEF_MCO_CALC  AS MNT_BR_OK, 
                            ABS(MNT_BR_CALC) as MNT_BR2 FROM RSFEXB1 r,TarifEXBN_1 t, INFO_RSA 
                            WHERE t.GHS=r.GHS 
                            AND INFO_RSA.NOSEQ=r.NOSEQ 
                            AND INFO_RSA.SEJXINF='1' ");
                // For SEJXINF '2', the deduction is NBEXB/10*TARIFEXB. NBEXB 30 and TARIFEXB 50
                // take off 150, so TARIF 2000 with unit coefficients gives 1850.
                o.doREQ_ACT(@"INSERT INTO EXB SELECT DISTINCT r.NOSEQ , 
                            (TARIF-(NBEXB/10*TARIFEXB))*QTE_CALC*COEF_CALC*COEF_MCO_CALC  AS MNT_BR_OK, 
                            ABS(MNT_BR_CALC) as MNT_BR2 FROM RSFEXB1 r,TarifEXBN_1 t, INFO_RSA 
                            WHERE t.GHS=r.GHS 
                            AND INFO_RSA.NOSEQ=r.NOSEQ 
                            AND INFO_RSA.SEJXINF='2' ");

                // The same two formulas apply to lines from March 2010 on, using TarifEXBN instead
                // of TarifEXBN_1.
                o.doREQ_ACT(@"INSERT INTO EXB SELECT DISTINCT r.NOSEQ , 
                            (TARIF-FORFAITEXB)*QTE_CALC*COEF_CALC*COEF_MCO_CALC  AS MNT_BR_OK, 
                            ABS(MNT_BR_CALC) as MNT_BR2 FROM RSFEXB2 r,TarifEXBN t, INFO_RSA 
                            WHERE t.GHS=r.GHS 
                            AND INFO_RSA.NOSEQ=r.NOSEQ 
                            AND INFO_RSA.SEJXINF='1' ");
                o.doREQ_ACT(@"INSERT INTO EXB SELECT DISTINCT r.NOSEQ , 
                            (TARIF-(NBEXB/10*TARIFEXB))*QTE_CALC*COEF_CALC*COEF_MCO_CALC  AS MNT_BR_OK, 
                            ABS(MNT_BR_CALC) as MNT_BR2 FROM RSFEXB2 r,TarifEXBN t, INFO_RSA 
                            WHERE t.GHS=r.GHS 
                            AND INFO_RSA.NOSEQ=r.NOSEQ 
                            AND INFO_RSA.SEJXINF='2' ");

                //création de la table RSFNonEXB1
                o.doREQ_ACT("DROP TABLE RSFNonEXB1");
                o.doREQ_ACT(@"CREATE TABLE RSFNonEXB1(NOSEQ TEXT(10),GHS TEXT(4),QTE_CALC LONG,COEF_CALC DOUBLE,COEF_MCO_CALC DOUBLE,
                                MNT_BR_CALC DOUBLE)");
                // Built like RSFEXB1 but without INFO_RSFI and with nonzero SEJXINF required.
                // Every stay with nonzero SEJXINF appears here, whether or not it has an INFO_RSFI
                // row.
                o.doREQ_ACT(@"INSERT INTO RSFNonEXB1 SELECT DISTINCT INFO_RSA.NOSEQ,INFO_RSFB.GHS, CLng(QTE) AS QTE_CALC, 
                            (CLng(COEF)/100) AS COEF_CALC,(CLng(COEF_MCO)/10000) AS COEF_MCO_CALC, (CLng(MNT_BR)/100) AS MNT_BR_CALC 
                            FROM INFO_RSFB,INFO_RSFA,INFO_RSA 
                            WHERE INFO_RSFA.NATOP<>'5' and INFO_RSFB.CODE='GHS' 
                            AND INFO_RSA.NOSEQ=INFO_RSFB.NOSEQ AND INFO_RSA.GHS=INFO_RSFB.GHS   
                            AND INFO_RSFB.NOSEQ=INFO_RSfA.NOSEQ 
                            And (INFO_RSA.SEJXINF <> '0')
                            And ((CInt(INFO_RSA.ANNEESOR) = 2010 And CInt(INFO_RSA.MOISOR) < 3) Or (CInt(INFO_RSA.ANNEESOR) < 2010) )");

                //création de la table RSFNonEXB2
                o.doREQ_ACT("DROP TABLE RSFNonEXB2");
                o.doREQ_ACT(@"CREATE TABLE RSFNonEXB2(NOSEQ TEXT(10),GHS TEXT(4),QTE_CALC LONG,COEF_CALC DOUBLE,COEF_MCO_CALC DOUBLE,
                                MNT_BR_CALC DOUBLE)");
                o.doREQ_ACT(@"INSERT INTO RSFNonEXB2 SELECT DISTINCT INFO_RSA.NOSEQ,INFO_RSFB.GHS, CLng(QTE) AS QTE_CALC, 
                            (CLng(COEF)/100) AS COEF_CALC,(CLng(COEF_MCO)/10000) AS COEF_MCO_CALC, (CLng(MNT_BR)/100) AS MNT_BR_CALC 
                            FROM INFO_RSFB,INFO_RSFA,INFO_RSA 
                            WHERE INFO_RSFA.NATOP<>'5' and INFO_RSFB.CODE='GHS' 
                            AND INFO_RSA.NOSEQ=INFO_RSFB.NOSEQ AND INFO_RSA.GHS=INFO_RSFB.GHS   
                            AND INFO_RSFB.NOSEQ=INFO_RSfA.NOSEQ 
                            And (INFO_RSA.SEJXINF <> '0')
                             And ((CInt(INFO_RSA.ANNEESOR) = 2010 And CInt(INFO_RSA.MOISOR) >= 3) Or (CInt(INFO_RSA.ANNEESOR) > 2010))");

                //création table NonEXB contenant les montants attendus
                o.doREQ_ACT("DROP TABLE NonEXB");
                o.doREQ_ACT("CREATE TABLE NonEXB(NOSEQ TEXT(10), MNT_BR_OK DOUBLE , MNT_BR2 DOUBLE)");
                // Expected and billed amounts for those lines, with the same formulas and tariff
                // tables as EXB.
                o.doREQ_ACT(@"INSERT INTO NonEXB SELECT DISTINCT  r.NOSEQ , 
                            (TARIF-FORFAITEXB)*QTE_CALC*COEF_CALC*COEF_MCO_CALC  AS MNT_BR_OK, 
                            ABS(MNT_BR_CALC) as MNT_BR2 FROM RSFNonEXB1 r,TarifEXBN_1 t, INFO_RSA 
                            WHERE t.GHS=r.GHS 
                            AND INFO_RSA.NOSEQ=r.NOSEQ AND INFO_RSA.SEJXINF='1' ");
                o.doREQ_ACT(@"INSERT INTO NonEXB SELECT DISTINCT  r.NOSEQ , 
                            (TARIF-(NBEXB/10*TARIFEXB))*QTE_CALC*COEF_CALC*COEF_MCO_CALC  AS MNT_BR_OK, 
                            ABS(MNT_BR_CALC) as MNT_BR2 FROM RSFNonEXB1 r,TarifEXBN_1 t, INFO_RSA 
                            WHERE t.GHS=r.GHS 
                            AND INFO_RSA.NOSEQ=r.NOSEQ AND INFO_RSA.SEJXINF='2' ");
                o.doREQ_ACT(@"INSERT INTO NonEXB SELECT DISTINCT  r.NOSEQ , 
                            (TARIF-FORFAITEXB)*QTE_CALC*COEF_CALC*COEF_MCO_CALC  AS MNT_BR_OK, 
                            ABS(MNT_BR_CALC) as MNT_BR2 FROM RSFNonEXB2 r,TarifEXBN t, INFO_RSA 
                            WHERE t.GHS=r.GHS 
                            AND INFO_RSA.NOSEQ=r.NOSEQ AND INFO_RSA.SEJXINF='1' ");
                o.doREQ_ACT(@"INSERT INTO NonEXB SELECT DISTINCT  r.NOSEQ , 
                            (TARIF-(NBEXB/10*TARIFEXB))*QTE_CALC*COEF_CALC*COEF_MCO_CALC  AS MNT_BR_OK, 
                            ABS(MNT_BR_CALC) as MNT_BR2 FROM RSFNonEXB2 r,TarifEXBN t, INFO_RSA 
                            WHERE t.GHS=r.GHS 
                            AND INFO_RSA.NOSEQ=r.NOSEQ AND INFO_RSA.SEJXINF='2' ");

                //création de la tableProblemExb
                o.doREQ_ACT("DROP TABLE ProblemExb");
                // Each insert below skips NOSEQs already in ProblemExb, so the order 16, 18, 20
                // sets priority. Code 16 takes EXB stays with nonzero SEJXINF, FIN_SEJOUR 'B' and
                // an amount off by more than 1 (billed 1690 against 1700 is off by 10). Code 18
                // takes NonEXB stays off by more than 1. Code 20 takes EXB stays with SEJXINF '0'
                // off by more than 1, then any RSFEXB1 or RSFEXB2 stay with SEJXINF '0', with no
                // amount check.
                o.doREQ_ACT("CREATE TABLE ProblemExb(NOSEQ TEXT(10), pbexb INTEGER )");
                //	EXB, + NFS='B'
                o.doREQ_ACT(@"INSERT INTO ProblemExb SELECT DISTINCT EXB.NOSEQ , 16 as pbexb FROM EXB, INFO_RSA 
                                WHERE INFO_RSA.NOSEQ=EXB.NOSEQ 
                                AND INFO_RSA.SEJXINF <> '0' and abs(mnt_br2-mnt_br_ok) > 1 
                                and EXB.NOSEQ not in (select ProblemExb.noseq from ProblemExb where pbexb in (15,16,17,18,19,20))
                                and  EXB.NOSEQ in (select INFO_RSFI.NOSEQ from INFO_RSFI where INFO_RSFI.FIN_SEJOUR='B')");

                //	NO EXB, + NFS<>'B'
                o.doREQ_ACT(@"INSERT INTO ProblemExb SELECT DISTINCT NonEXB.NOSEQ , 18 as pbexb FROM NonEXB, INFO_RSA 
                                WHERE INFO_RSA.NOSEQ=NonEXB.NOSEQ 
                                AND INFO_RSA.SEJXINF <> '0' and abs(mnt_br2-mnt_br_ok) > 1
                                and NonEXB.NOSEQ not in (select ProblemExb.noseq from ProblemExb where pbexb in (16,17,18,19,20))");

                //	EXB, + NFS = 0
                o.doREQ_ACT(@"INSERT INTO ProblemExb SELECT DISTINCT EXB.NOSEQ , 20 as pbexb FROM EXB, INFO_RSA 
                                WHERE INFO_RSA.NOSEQ=EXB.NOSEQ 
                                AND INFO_RSA.SEJXINF = '0' and abs(mnt_br2-mnt_br_ok) > 1
                                and EXB.NOSEQ not in (select ProblemExb.noseq from ProblemExb where pbexb in (15,16,17,18,19,20))");
                //	NO EXB, + NFS = 0
                o.doREQ_ACT(@"INSERT INTO ProblemExb SELECT DISTINCT RSFEXB1.NOSEQ , 20 as pbexb FROM RSFEXB1, INFO_RSA 
                                WHERE INFO_RSA.NOSEQ=RSFEXB1.NOSEQ 
                                AND INFO_RSA.SEJXINF = '0' 
                                and RSFEXB1.NOSEQ not in (select ProblemExb.noseq from ProblemExb where pbexb in (15,16,17,18,19,20))");
                //	NO EXB, + NFS = 0
                o.doREQ_ACT(@"INSERT INTO ProblemExb SELECT DISTINCT RSFEXB2.NOSEQ , 20 as pbexb FROM RSFEXB2, INFO_RSA 
                                WHERE INFO_RSA.NOSEQ=RSFEXB2.NOSEQ 
                                AND INFO_RSA.SEJXINF = '0' 
                                and RSFEXB2.NOSEQ not in (select ProblemExb.noseq from ProblemExb where pbexb in (15,16,17,18,19,20))");

                o.doREQ_ACT("INSERT INTO RES_CTL_MT2A SELECT DISTINCT NOSEQ, pbexb as NOTEST  FROM  ProblemExb");

                // une recherche a montré que les codes 16,18 et 20 apparaissent parfois avec les codes 11,12 et 13
                // les extraits testés concernent l'année 2009 (exemple tec=55)
                o.doREQ_ACT(@"DELETE FROM RES_CTL_MT2A WHERE NOTEST=11 AND NOSEQ IN 
                                (SELECT RES_CTL_MT2A.NOSEQ FROM RES_CTL_MT2A WHERE NOTEST in (16,18,20))");
                // The same clearing applies to code 12 here and code 13 next: a stay that failed a
                // price or amount check and also got 16, 18 or 20 keeps only the latter.
                o.doREQ_ACT(@"DELETE FROM RES_CTL_MT2A WHERE NOTEST=12 AND NOSEQ IN 
                                (SELECT RES_CTL_MT2A.NOSEQ FROM RES_CTL_MT2A WHERE NOTEST in (16,18,20))");
                o.doREQ_ACT(@"DELETE FROM RES_CTL_MT2A WHERE NOTEST=13 AND NOSEQ IN 
                                (SELECT RES_CTL_MT2A.NOSEQ FROM RES_CTL_MT2A WHERE NOTEST in (16,18,20))");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }


        //Tests 107 à 122 : valorisation ACE
        void Process_T107To122()
        {
            // Runs tests 107 to 122 on the lines moved by PreprocessACE, split by exit date as in
            // Process_T11ToT13. Tests 107 to 114 compare unit prices with TarifACEAnneeN_1 and
            // TarifACEAnneeN; tests 115 to 122 recompute each line's BR from its own PU. After
            // each code, its rows are dropped for stays already holding another code above 100, so
            // a stay keeps the first such code it got.
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);

                // création de la table contenant les pu, qté, ghs des RSF-B
                o.doREQ_ACT("DROP TABLE RSFB1");
                o.doREQ_ACT(@"CREATE TABLE RSFB1(NOSEQ TEXT(10),CODE TEXT(4),PU_CALC DOUBLE,QTE_CALC LONG,COEF_CALC DOUBLE,
                                COEF_MCO_CALC DOUBLE,MNT_BR_CALC DOUBLE, COEF_GEO DOUBLE)");
                // Only the eight codes moved into INFO_RSFB_ACE are read. The scaling of PU, COEF,
                // COEF_MCO and MNT_BR matches Process_T11ToT13.
                o.doREQ_ACT(@"INSERT INTO RSFB1 SELECT DISTINCT INFO_RSFB_ACE.NOSEQ,INFO_RSFB_ACE.CODE,(CLng(PU)/100) AS PU_CALC, 
                            CLng(QTE) AS QTE_CALC, (CLng(COEF)/100) AS COEF_CALC,(CLng(COEF_MCO)/10000) AS COEF_MCO_CALC, 
                            (CLng(MNT_BR)/100) AS MNT_BR_CALC, 1 AS COEF_GEO 
                            FROM INFO_RSFB_ACE,INFO_RSA WHERE CODE IN ('FFM','ATU','SE1','SE2','SE3','SE4','FSD','VDE') 
                            AND INFO_RSA.NOSEQ=INFO_RSFB_ACE.NOSEQ 
                            And ((CInt(INFO_RSA.ANNEESOR) = 2010 And CInt(INFO_RSA.MOISOR) < 3) Or (CInt(INFO_RSA.ANNEESOR) < 2010))");
                o.doREQ_ACT("DROP TABLE RSFB2");
                o.doREQ_ACT(@"CREATE TABLE RSFB2(NOSEQ TEXT(10),CODE TEXT(4),PU_CALC DOUBLE,QTE_CALC LONG,COEF_CALC DOUBLE,
                                COEF_MCO_CALC DOUBLE,MNT_BR_CALC DOUBLE, COEF_GEO DOUBLE)");
                o.doREQ_ACT(@"INSERT INTO RSFB2 SELECT DISTINCT INFO_RSFB_ACE.NOSEQ,INFO_RSFB_ACE.CODE,(CLng(PU)/100) AS PU_CALC, 
                                CLng(QTE) AS QTE_CALC, (CLng(COEF)/100) AS COEF_CALC,(CLng(COEF_MCO)/10000) AS COEF_MCO_CALC, 
                                (CLng(MNT_BR)/100) AS MNT_BR_CALC, 1 AS COEF_GEO FROM INFO_RSFB_ACE,INFO_RSA 
                                WHERE CODE IN ('FFM','ATU','SE1','SE2','SE3','SE4','FSD','VDE') 
                                AND INFO_RSA.NOSEQ=INFO_RSFB_ACE.NOSEQ
                                And ((CInt(INFO_RSA.ANNEESOR) = 2010 And CInt(INFO_RSA.MOISOR) >= 3) Or (CInt(INFO_RSA.ANNEESOR) > 2010))");

                //detecter les erreurs pour r.COEF_MCO=0
                o.doREQ_ACT("UPDATE RSFB1 SET COEF_MCO_CALC =1 WHERE COEF_MCO_CALC=0");
                o.doREQ_ACT("UPDATE RSFB2 SET COEF_MCO_CALC =1 WHERE COEF_MCO_CALC=0");

                //-- -- TESTS -- --
                //Teste 107 : valorisation V10 - test PU FFM et PU différent ne diffère pas tarif +7%
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                // For exits before March 2010, the FFM price is tried against both tariff tables.
                // The ratio PU_CALC/TARIF must lie between 0.929 and 1.42987: with TARIF 25, a PU
                // of 26.75 (ratio 1.07) passes and 23 (ratio 0.92) fails.
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN_1 
                                WHERE RSFB1.CODE='FFM' AND TarifACEAnneeN_1.GHS='FFM' 
                                AND ((PU_CALC/TARIF<0.929) OR (PU_CALC/TARIF>1.42987))");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN 
                                WHERE RSFB1.CODE='FFM' AND TarifACEAnneeN.GHS='FFM' 
                                AND ((PU_CALC/TARIF<0.929) OR (PU_CALC/TARIF>1.42987))");

                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2,TarifACEAnneeN 
                                WHERE RSFB2.CODE='FFM' AND TarifACEAnneeN.GHS='FFM' 
                                AND ((PU_CALC/TARIF<0.929) OR (PU_CALC/TARIF>1.42987))");
                // Each of the two inserts into TOT1 yields at most one row per NOSEQ. COUNT>1
                // therefore keeps an early stay only when its price failed against both tables,
                // while every TOT2 stay is kept.
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 107 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 
                                GROUP BY NOSEQ HAVING COUNT(NOSEQ)>1 UNION SELECT NOSEQ FROM TOT2))");
                // Drops code 107 for stays already holding any other code above 100, such as 102
                // or 106.
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=107 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>107 AND NOTEST>100)");


                //Teste 108 : valorisation V10 - test PU ATU , majoration coef geo et PU différent ne diffère pas tarif
                //recupérer le coefficient géodemographique de l'établissement
                string fin = "";
                // The coefficient stays "1" unless the finess value below matches one of the
                // listed prefixes.
                string coef = "1";
                // Reads finess through doREQ_SEL. One coefficient is derived for the whole run and
                // applied to every ATU, SE, FSD and VDE line.
                fin = o.doREQ_SEL("select finess from info_rsa").ToString();
                if (fin != "")
                {
                    // The first two characters choose a coefficient, then the first four can
                    // replace it. A value starting '9704' matches no two-character case and gets
                    // 1.3, one starting '75' gets 1.07, and anything else keeps 1.
                    switch (fin.Substring(0, 2))
                    {
                        case "75":
                        case "91":
                        case "92":
                        case "93":
                        case "94":
                        case "77":
                        case "78":
                        case "95": coef = "1.07"; break;
                        case "2A": coef = "1.05"; break;
                        case "2B": coef = "1.05"; break;
                    }
                    // Substring(0, 4) throws ArgumentOutOfRangeException on a value shorter than
                    // four characters. The catch then ends the method with that message.
                    switch (fin.Substring(0, 4))
                    {
                        case "9701":
                        case "9702":
                        case "9703": coef = "1.25"; break;
                        case "9704": coef = "1.3"; break;
                    }
                }
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                // A price fails when it differs from TARIF and, divided by coef, is still more
                // than 0.01 away. With coef 1.07 and TARIF 25, PU 26.75 gives 25.00 and passes, PU
                // 25 equals TARIF and passes, and PU 26 gives 24.30 and fails. coef is pasted into
                // the SQL text, so it must keep a dot as its decimal separator.
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN_1 
                                WHERE RSFB1.CODE='ATU' 
                                AND TarifACEAnneeN_1.GHS='ATU' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN 
                                WHERE RSFB1.CODE='ATU' 
                                AND TarifACEAnneeN.GHS='ATU' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");

                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2,TarifACEAnneeN 
                                WHERE RSFB2.CODE='ATU' 
                                AND TarifACEAnneeN.GHS='ATU' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                // Early lines follow the same two-table rule as 107: only NOSEQs that failed
                // against both TarifACEAnneeN_1 and TarifACEAnneeN are kept, plus every TOT2
                // failure.
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 108 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 
                                GROUP BY NOSEQ HAVING COUNT(NOSEQ)>1) UNION SELECT NOSEQ FROM TOT2)");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=108 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>108 AND NOTEST>100)");


                //Teste 109 : valorisation V10 - test SE1 et PU différent du tarif BO
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                // Blocks 109 to 114 repeat the 108 check for SE1, SE2, SE3, SE4, FSD and VDE, with
                // the same coef, tables and follow-up delete; only the code and the test number
                // change.
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN_1 
                                WHERE RSFB1.CODE='SE1' 
                                AND TarifACEAnneeN_1.GHS='SE1' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN 
                                WHERE RSFB1.CODE='SE1' 
                                AND TarifACEAnneeN.GHS='SE1' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");

                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2,TarifACEAnneeN 
                                WHERE RSFB2.CODE='SE1' 
                                AND TarifACEAnneeN.GHS='SE1' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 109 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 GROUP BY NOSEQ HAVING COUNT(NOSEQ)>1) 
                                UNION SELECT NOSEQ FROM TOT2)");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=109 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>109 AND NOTEST>100)");


                //Teste 110 : valorisation V10 - test SE2 et PU différent du tarif BO
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN_1 
                                WHERE RSFB1.CODE='SE2' 
                                AND TarifACEAnneeN_1.GHS='SE2' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN 
                                WHERE RSFB1.CODE='SE2' 
                                AND TarifACEAnneeN.GHS='SE2' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");

                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2,TarifACEAnneeN 
                                WHERE RSFB2.CODE='SE2' 
                                AND TarifACEAnneeN.GHS='SE2' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 110 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 GROUP BY NOSEQ HAVING COUNT(NOSEQ)>1) 
                                UNION SELECT NOSEQ FROM TOT2)");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=110 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>110 AND NOTEST>100)");


                //Teste 111 : valorisation V10 - test SE3 et PU différent du tarif BO
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN_1 
                                WHERE RSFB1.CODE='SE3' 
                                AND TarifACEAnneeN_1.GHS='SE3' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN 
                                WHERE RSFB1.CODE='SE3' 
                                AND TarifACEAnneeN.GHS='SE3' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");

                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2,TarifACEAnneeN 
                                WHERE RSFB2.CODE='SE3' 
                                AND TarifACEAnneeN.GHS='SE3' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 111 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 GROUP BY NOSEQ HAVING COUNT(NOSEQ)>1) 
                                UNION SELECT NOSEQ FROM TOT2)");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=111 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>111 AND NOTEST>100)");


                //Teste 112 : valorisation V10 - test SE4 et PU différent du tarif BO
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN_1 
                                WHERE RSFB1.CODE='SE4' 
                                AND TarifACEAnneeN_1.GHS='SE4' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN 
                                WHERE RSFB1.CODE='SE4' 
                                AND TarifACEAnneeN.GHS='SE4' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");

                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2,TarifACEAnneeN 
                                WHERE RSFB2.CODE='SE4' 
                                AND TarifACEAnneeN.GHS='SE4' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 112 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 GROUP BY NOSEQ HAVING COUNT(NOSEQ)>1) 
                                UNION SELECT NOSEQ FROM TOT2)");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=112 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>112 AND NOTEST>100)");


                //Teste 113 : valorisation V10 - test FSD et PU différent du tarif BO
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN_1 
                                WHERE RSFB1.CODE='FSD' 
                                AND TarifACEAnneeN_1.GHS='FSD' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN 
                                WHERE RSFB1.CODE='FSD' 
                                AND TarifACEAnneeN.GHS='FSD' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");

                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2,TarifACEAnneeN 
                                WHERE RSFB2.CODE='FSD' 
                                AND TarifACEAnneeN.GHS='FSD' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 113 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 GROUP BY NOSEQ HAVING COUNT(NOSEQ)>1) 
                                UNION SELECT NOSEQ FROM TOT2)");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=113 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>113 AND NOTEST>100)");

                //Teste 114 : valorisation V10 - test VDE et PU différent du tarif BO
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN_1 
                                WHERE RSFB1.CODE='VDE' 
                                AND TarifACEAnneeN_1.GHS='VDE' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1,TarifACEAnneeN 
                                WHERE RSFB1.CODE='VDE' 
                                AND TarifACEAnneeN.GHS='VDE' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");

                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2,TarifACEAnneeN 
                                WHERE RSFB2.CODE='VDE' 
                                AND TarifACEAnneeN.GHS='VDE' 
                                AND ((PU_CALC<>TARIF) and ABS((PU_CALC/" + coef + ")-TARIF)>0.01)");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 114 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 GROUP BY NOSEQ HAVING COUNT(NOSEQ)>1) 
                                UNION SELECT NOSEQ FROM TOT2)");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=114 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>114 AND NOTEST>100)");


                //Teste 115 : valorisation V10 - test FFM et BR différent de ce qui est attendu
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                // Test 115 checks FFM lines against their own price: MNT_BR_CALC must be within 1
                // of PU_CALC*QTE_CALC*COEF_CALC*COEF_MCO_CALC. PU 25, QTE 2, COEF 1 and COEF_MCO
                // 0.8 expect 40, so a BR of 50 fails.
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1 WHERE RSFB1.CODE='FFM' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC*COEF_MCO_CALC)>1");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2 WHERE RSFB2.CODE='FFM' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC*COEF_MCO_CALC)>1");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 115 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 UNION SELECT NOSEQ FROM TOT2))");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=115 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>115 AND NOTEST>100)");


                //Teste 116 : valorisation V10 - test ATU et BR différent de ce qui est attendu
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                // From 116 on, the product leaves COEF_MCO_CALC out. PU 25, QTE 2 and COEF 1
                // expect 50 whatever COEF_MCO holds: a BR of 49.50 passes and 48 fails.
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1 
                                WHERE RSFB1.CODE='ATU' AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2 WHERE RSFB2.CODE='ATU' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 116 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 UNION SELECT NOSEQ FROM TOT2))");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=116 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>116 AND NOTEST>100)");


                //Teste 117 : valorisation V10 - test SE1 et BR différent de ce qui est attendu
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                // Tests 117 to 122 apply the 116 rule to SE1, SE2, SE3, SE4, FSD and VDE in turn,
                // each followed by the usual delete for stays holding another code above 100.
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1 WHERE RSFB1.CODE='SE1' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2 WHERE RSFB2.CODE='SE1' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 117 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 UNION SELECT NOSEQ FROM TOT2))");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=117 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>117 AND NOTEST>100)");


                //Teste 118 : valorisation V10 - test SE2 et BR différent de ce qui est attendu
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1 WHERE RSFB1.CODE='SE2' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2 WHERE RSFB2.CODE='SE2' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 118 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 UNION SELECT NOSEQ FROM TOT2))");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=118 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>118 AND NOTEST>100)");


                //Teste 119 : valorisation V10 - test SE3 et BR différent de ce qui est attendu
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1 WHERE RSFB1.CODE='SE3' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2 WHERE RSFB2.CODE='SE3' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 119 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 UNION SELECT NOSEQ FROM TOT2))");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=119 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>119 AND NOTEST>100)");


                //Teste 120 : valorisation V10 - test SE4 et BR différent de ce qui est attendu
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1 WHERE RSFB1.CODE='SE4' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2 WHERE RSFB2.CODE='SE4' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 120 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 UNION SELECT NOSEQ FROM TOT2))");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=120 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>120 AND NOTEST>100)");


                //Teste 121 : valorisation V10 - test FSD et BR différent de ce qui est attendu
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1 WHERE RSFB1.CODE='FSD' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2 WHERE RSFB2.CODE='FSD' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 121 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 UNION SELECT NOSEQ FROM TOT2))");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=121 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>121 AND NOTEST>100)");


                //Teste 122 : valorisation V10 - test VDE et BR différent de ce qui est attendu
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("CREATE TABLE TOT1(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT1 SELECT DISTINCT NOSEQ FROM RSFB1 WHERE RSFB1.CODE='VDE' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT("CREATE TABLE TOT2(NOSEQ TEXT(10))");
                o.doREQ_ACT(@"INSERT INTO TOT2 SELECT DISTINCT NOSEQ FROM RSFB2 WHERE RSFB2.CODE='VDE' 
                                AND ABS(MNT_BR_CALC-PU_CALC*QTE_CALC*COEF_CALC)>1");
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 122 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM (SELECT NOSEQ FROM TOT1 UNION SELECT NOSEQ FROM TOT2))");
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=122 AND NOSEQ IN 
                                (SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>122 AND NOTEST>100)");

                //suppression des tables devenus inutiles
                o.doREQ_ACT("DROP TABLE TOT1");
                o.doREQ_ACT("DROP TABLE TOT2");
                o.doREQ_ACT("DROP TABLE RSFB1");
                o.doREQ_ACT("DROP TABLE RSFB2");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }
        #endregion

        #region "V11"
        //Traitement des séjours v911
        void Process_T911()
        {
            // Builds code 911 from INFO_RSFB lines of stays that have an INFO_RSA row. A stay is
            // flagged when it has several GHS lines in a listed GHS group that survives the
            // exclusions in Vire. It is also flagged when its GHM is '14Z08Z' and it has GHS,
            // FACT0, FACTA or D0 to D2 lines. Process calls it after test 8 and before test 10.
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);

                o.doREQ_ACT("DROP TABLE INFO_RSFB_V911");
                o.doREQ_ACT(@"CREATE TABLE INFO_RSFB_V911(NOINDEX TEXT(10),NATOP TEXT(1),NOSEQ TEXT(10),NOFACT TEXT(3),
                                ANNEESOR TEXT(4),MOISOR TEXT(2),CODE TEXT(5),QTE TEXT(3),COEF TEXT(5),COEF_MCO TEXT(5),
                                PU TEXT(7),MNT_BR TEXT(8),GHS TEXT(4))");
                // The inner join keeps only lines whose NOSEQ has an INFO_RSA row.
                o.doREQ_ACT(@"INSERT INTO INFO_RSFB_V911 SELECT B.* FROM INFO_RSFB B, INFO_RSA A  
                               WHERE B.NOSEQ=A.NOSEQ ");

                o.doREQ_ACT("DROP TABLE chiresth");
                o.doREQ_ACT("CREATE TABLE chiresth(NOSEQ TEXT(10))");
                // This is the GHM list of test 4 without '24Z19Z'. These stays leave only the
                // several-GHS check; the 14Z08Z checks read INFO_RSFB_V911, which still holds
                // them.
                o.doREQ_ACT(@"INSERT INTO chiresth SELECT distinct NOSEQ FROM INFO_RSA 
                               WHERE GHM in ('09Z02Z','23Z03Z','28Z05Z','28Z06Z') ");

                o.doREQ_ACT("DROP TABLE INFO_RSFB_V11");
                o.doREQ_ACT(@"CREATE TABLE INFO_RSFB_V11(NOINDEX TEXT(10),NATOP TEXT(1),NOSEQ TEXT(10),NOFACT TEXT(3),
                                ANNEESOR TEXT(4),MOISOR TEXT(2),CODE TEXT(5),QTE TEXT(3),COEF TEXT(5),COEF_MCO TEXT(5),
                                PU TEXT(7),MNT_BR TEXT(8),GHS TEXT(4))");
                o.doREQ_ACT(@"INSERT INTO INFO_RSFB_V11 SELECT B.* FROM INFO_RSFB_V911 B 
                                where B.NOSEQ not in (select NOSEQ from chiresth) ");

                o.doREQ_ACT("DROP TABLE T1");
                o.doREQ_ACT("CREATE TABLE T1(NOSEQ TEXT(10))");
                // GHS lines are counted per NOSEQ, so T1 holds stays with at least two, repeated
                // codes included. The next delete removes stays with any NATOP '5' INFO_RSFA row.
                o.doREQ_ACT(@"INSERT INTO T1 SELECT DISTINCT NOSEQ   FROM INFO_RSFB_V11
                                WHERE CODE='GHS' 
                                GROUP BY INFO_RSFB_V11.NOSEQ HAVING COUNT(*)>1");
                o.doREQ_ACT("DELETE * FROM T1 WHERE NOSEQ IN (SELECT NOSEQ FROM INFO_RSFA WHERE NATOP='5')");

                o.doREQ_ACT("DROP TABLE T11");
                // flag is text, so the numbers inserted below are stored as '14', '15' and so on,
                // and Vire compares them as strings.
                o.doREQ_ACT("CREATE TABLE T11(NOSEQ TEXT(10),flag TEXT(2))");
                //test 14
                o.doREQ_ACT(@"INSERT INTO T11 SELECT DISTINCT INFO_RSFB_V11.NOSEQ,14  as flag   FROM INFO_RSFB_V11, T1
                                WHERE INFO_RSFB_V11.NOSEQ=T1.NOSEQ 
                                And CODE='GHS' And LEFT(GHS,2) IN ('53','54')");
                //test 15
                o.doREQ_ACT(@"INSERT INTO T11 SELECT DISTINCT INFO_RSFB_V11.NOSEQ,15  as flag   FROM INFO_RSFB_V11, T1
                                WHERE INFO_RSFB_V11.NOSEQ=T1.NOSEQ 
                                And CODE='GHS' And LEFT(GHS,2) IN ('58')");
                //test 22
                o.doREQ_ACT(@"INSERT INTO T11 SELECT DISTINCT INFO_RSFB_V11.NOSEQ,22  as flag   FROM INFO_RSFB_V11, T1
                                WHERE INFO_RSFB_V11.NOSEQ=T1.NOSEQ 
                                And CODE='GHS' And GHS='9606' ");
                //test 23
                o.doREQ_ACT(@"INSERT INTO T11 SELECT DISTINCT INFO_RSFB_V11.NOSEQ,23  as flag   FROM INFO_RSFB_V11, T1
                                WHERE INFO_RSFB_V11.NOSEQ=T1.NOSEQ 
                                And CODE='GHS' And GHS='9613' ");
                //test 24
                o.doREQ_ACT(@"INSERT INTO T11 SELECT DISTINCT INFO_RSFB_V11.NOSEQ,24  as flag   FROM INFO_RSFB_V11, T1
                                WHERE INFO_RSFB_V11.NOSEQ=T1.NOSEQ 
                                And CODE='GHS' And GHS='9616' ");
                //test 30
                o.doREQ_ACT(@"INSERT INTO T11 SELECT DISTINCT INFO_RSFB_V11.NOSEQ,30 as flag  FROM INFO_RSFB_V11, T1
                                WHERE INFO_RSFB_V11.NOSEQ=T1.NOSEQ 
                                And CODE='GHS' 
                                And (GHS in('9614','9615') OR LEFT(CODE,2) in ('D0','D1','D2') )  ");

                // Vire lists stays to take out of T11: those with both flags 14 and 15, those with
                // 15 and any flag other than 14 or 15, and any with 22, 23 or 24. A stay flagged
                // 14 alone, 15 alone, or 14 with 30 stays in T11.
                o.doREQ_ACT("DROP TABLE Vire");
                o.doREQ_ACT("CREATE TABLE Vire(NOSEQ TEXT(10))");
                //test 14 bis
                o.doREQ_ACT(@"INSERT INTO Vire SELECT DISTINCT NOSEQ  FROM T11 
                                WHERE flag='14' and NOSEQ IN (SELECT NOSEQ FROM T11 WHERE flag='15')");
                o.doREQ_ACT(@"INSERT INTO Vire SELECT DISTINCT NOSEQ  FROM T11 
                                WHERE flag='15' and NOSEQ IN (SELECT NOSEQ FROM T11 WHERE flag not in ('14','15'))");
                o.doREQ_ACT(@"INSERT INTO Vire SELECT DISTINCT NOSEQ  FROM T11 
                                WHERE flag in ('22','23','24')");
                // The deletion is by NOSEQ, so every flag row of a listed stay goes, not only the
                // row that matched.
                o.doREQ_ACT("DELETE * FROM T11 WHERE NOSEQ in (SELECT NOSEQ FROM Vire) ");



                //test 16 : V911:séjour 14Z08Z sans BACCAS
                //only one per stay
                o.doREQ_ACT("DROP TABLE sansghs");
                o.doREQ_ACT("CREATE TABLE sansghs(NOSEQ TEXT(10) )");
                // COUNT(*) runs over the three-table join, so a stay with two non-'5' INFO_RSFA
                // rows counts each qualifying line twice. One GHS line with two such rows gives 2
                // and lands in sansghs2 instead of here.
                o.doREQ_ACT(@"INSERT INTO sansghs 
                                SELECT DISTINCT V.NOSEQ FROM INFO_RSFB_V911 V, INFO_RSFA A,INFO_RSA S
                                WHERE ((V.CODE in('GHS','FACT0','FACTA') or LEFT(V.code,2) in ('D0','D1','D2')) and S.ghm='14Z08Z')
                                And V.NOSEQ = A.NOSEQ And A.NATOP<>'5'
                                And V.NOSEQ = S.NOSEQ 
                                GROUP BY V.NOSEQ HAVING COUNT(*)<2");
                //more than one per stay
                o.doREQ_ACT("DROP TABLE sansghs2");
                o.doREQ_ACT("CREATE TABLE sansghs2(NOSEQ TEXT(10) )");
                // sansghs takes counts below 2 and this table counts above 1. Together, every
                // 14Z08Z stay with at least one qualifying joined row reaches code 911.
                o.doREQ_ACT(@"INSERT INTO sansghs2 
                                SELECT DISTINCT V.NOSEQ FROM INFO_RSFB_V911 V, INFO_RSFA A,INFO_RSA S
                                WHERE ((V.CODE in('GHS','FACT0','FACTA') or LEFT(V.code,2) in ('D0','D1','D2')) and S.ghm='14Z08Z')
                                And V.NOSEQ = A.NOSEQ And A.NATOP<>'5'
                                And V.NOSEQ = S.NOSEQ 
                                GROUP BY V.NOSEQ HAVING COUNT(*)>1");

                //création de l'erreur 911 dans la table des résultats RES_CTL_MT2A
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 911 AS NOTEST,NOSEQ FROM 
				(SELECT DISTINCT NOSEQ FROM(
											SELECT NOSEQ FROM T11 
                                            UNION
                                            SELECT NOSEQ FROM sansghs 
                                            UNION
                                            SELECT NOSEQ FROM sansghs2 
											))");

                //supprimmer les tables temporaires
                o.doREQ_ACT("DROP TABLE T1");
                o.doREQ_ACT("DROP TABLE T11");
                o.doREQ_ACT("DROP TABLE sansghs");
                o.doREQ_ACT("DROP TABLE sansghs2");
                o.doREQ_ACT("DROP TABLE Vire");
                o.doREQ_ACT("DROP TABLE chiresth");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }
        void Process_T911b()
        {
        }
        #endregion

        //Rules process start module
        void Process()
        {
            // Writes codes 1 to 14 and 911 for the stays left in the main tables after
            // PreprocessACE. The order is fixed because later deletions read earlier codes: test
            // 10 drops stays already holding a code below 10, Process_T11ToT13 drops those with a
            // lower code, and Process_T15To20 clears 11 to 13. Tests 2 and 11 also read ACE_NOSEQ.
            // Test 14 runs last with no exclusion, so it can sit next to any code.
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);

                //Test 1
                //"********************************************************************
                //"**** VALORISATION                                              ****
                //"********************************************************************
                //" Certains séjours n'ont pas de RSF-B associé mais le total des RSF-A n'est pas à 0 
                //"sauf aucune facturation à 0
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 1 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM INFO_RSFA WHERE CLng(TOTAL_BR_PH)<>0 GROUP BY NOSEQ HAVING COUNT(*)=1)");
                // Test 1 first takes NOSEQs with exactly one INFO_RSFA row whose TOTAL_BR_PH is
                // not 0. The WHERE runs before the COUNT, so zero-total rows are ignored. This
                // delete then keeps only stays with no line left in INFO_RSFB.
                o.doREQ_ACT("DELETE * FROM RES_CTL_MT2A WHERE NOTEST=1 AND NOSEQ IN (SELECT NOSEQ FROM INFO_RSFB)");

                //Test 2
                //" Certains séjours ont pour GHM les "90*" notamment les 90H02Z et 90H03Z 
                //"excepté 90Z00Z 90Z01Z 90Z02Z 90H01Z 90Z03Z
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 2 AS NOTEST,NOSEQ FROM (SELECT DISTINCT NOSEQ 
                                FROM INFO_RSA WHERE GHM IN ('90Z00Z','90Z01Z','90Z02Z','90H01Z','90Z03Z'))");
                //retraiter les séjours en ACE
                o.doREQ_ACT("DELETE * FROM RES_CTL_MT2A WHERE NOTEST=2 AND NOSEQ IN (SELECT NOSEQ FROM ACE_NOSEQ)");

                //Test 3
                //" Certains sont en prestations inter-établissements
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 3 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM INFO_RSA WHERE TYPSEJ='B')");

                //Test 4
                //" Certains sont en chirurgie esthétique ou dialyse péritonéale
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 4 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM INFO_RSA WHERE GHM IN ('09Z02Z','23Z03Z','28Z05Z','28Z06Z','24Z19Z'))");

                //Test 5
                //" Certains ont une prestation PJ 
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 5 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM INFO_RSFB WHERE CODE='PJ')");

                //Test 6
                //" Certains n'ont pas de code prestation
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 6 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM INFO_RSFB WHERE CODE='     ')");

                //Test 7
                //"Facture avec un montant total RSF-A à 0 et des lignes de RSF-B
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 7 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM INFO_RSFB WHERE NOSEQ IN 
                                    (SELECT DISTINCT NOSEQ FROM INFO_RSFA 
                                    WHERE (CLng(TOTAL_BR_PH)+CLng(TOTAL_MR_PH)+CLng(TOTAL_HON_FACT)+CLng(TOTAL_HON_MR)+CLng(TOTAL_PART_ASS_AVT_OC)+CLng(TOTAL_MR_OC_PH)+CLng(TOTAL_MR_OC_HON)+CLng(TOTAL_FACT_PH))=0))");
                //sauf Les annulations quand même valorisés
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=7 AND NOSEQ IN 
                                (SELECT NOSEQ FROM INFO_RSFB WHERE CLng(NOFACT)>1)");

                //Test 8
                //" Détection des avoirs et factures simultanés pour mt à 0 ( notamment acconage à -12€) 
                Process_T8();

                //Test 911 : séjours V11 avec plusieurs GHS
                Process_T911();
                Process_T911b();

                //Test 9
                //Limite la valorisation pour éclusion des séjours ne correspondant pas à V10 
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 10 AS NOTEST,NOSEQ FROM 
                                (SELECT DISTINCT NOSEQ FROM INFO_RSFB)");
                // supprimer les séjours correspondant sauf annulation de facture (avoir tout seul)

                //Loi d'exclusion V911
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=10 AND NOSEQ IN 
                                (SELECT NOSEQ FROM INFO_RSFB WHERE CLng(NOFACT)>1)");
                // Test 10 starts from every NOSEQ with an INFO_RSFB line and removes stays with
                // any NOFACT above 1. This statement removes stays with GHM '24Z15Z' or a GHS, D0
                // or D1 line. The next removes stays with GHM '14Z08Z' or a GHS, FACT0, FACTA or
                // D0 to D2 line. A single matching line removes the whole stay.
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=10 AND NOSEQ IN 
                                (SELECT INFO_RSFB.NOSEQ FROM INFO_RSFB,INFO_RSA WHERE INFO_RSA.NOSEQ=INFO_RSFB.NOSEQ 
                                AND (GHM='24Z15Z' OR CODE LIKE 'D0%' OR CODE LIKE 'D1%' OR CODE='GHS'))");
                // After this delete, the next statement also takes out stays that already hold a
                // code from 1 to 8.
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=10 AND NOSEQ IN 
                            (SELECT INFO_RSFB.NOSEQ FROM INFO_RSFB,INFO_RSA WHERE INFO_RSA.NOSEQ=INFO_RSFB.NOSEQ 
                            AND (GHM='14Z08Z' OR CODE LIKE 'D0%' OR CODE LIKE 'D1%' OR CODE LIKE 'D2%' OR CODE in ('GHS','FACT0','FACTA')))");

                //" supprimer les séjour déjà identifiés avec des problèmes 'graves'
                o.doREQ_ACT(@"DELETE * FROM RES_CTL_MT2A WHERE NOTEST=10 AND NOSEQ IN 
                                (SELECT RES_CTL_MT2A.NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<10 )");

                //Test 11 à 13 : detection tarifs V10
                Process_T11ToT13();

                //Test 15 à 20 : valorisation EXB
                Process_T15To20();

                //Test 14
                //" RSF-B avec GHS des suppléments journaliers à vérifier ou non renseigné
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 14 AS NOTEST,NOSEQ FROM 
                            (SELECT DISTINCT NOSEQ FROM INFO_RSFB 
                            WHERE CODE IN ('NN1','NN2','NN3','REA','REP','STF','SSC','SRC','SRA','EXH') AND GHS ='0')");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }

        //Rules process start module - ACE
        void ProcessACE()
        {
            // Writes codes 101 to 122 for the stays moved into the *_ACE tables, so PreprocessACE
            // must run first. INFO_RSFA_ACE was built by joining INFO_RSFA with INFO_RSFB_ACE, so
            // test 101 finds a NOSEQ there only when it had no INFO_RSFA row before the move. Most
            // codes are followed by a delete for stays already holding another code above 100; 101
            // and 103 are not.
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);

                // Test 101
                // Séjours avec plusieurs RSF-B contenant des éléments valorisables quand un (ou plusieurs) RSF-C est associé 
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 101 AS NOTEST,NOSEQ FROM 
                            (SELECT DISTINCT NOSEQ FROM INFO_RSFB_ACE 
                            WHERE INFO_RSFB_ACE.NOSEQ not IN (SELECT DISTINCT NOSEQ FROM INFO_RSFA_ACE))");
                // Test 102
                // Séjours avec plusieurs ligne de prestation RSF-B avec les GHS 
                // exclusion noSeq déjà identifiés en erreur 
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 102 AS NOTEST,NOSEQ FROM 
                            (SELECT DISTINCT NOSEQ FROM INFO_RSFB_ACE WHERE INFO_RSFB_ACE.CODE = 'GHS')");
                // Test 102 takes any moved stay with a GHS line. This delete then drops 102 for
                // stays already holding 101.
                o.doREQ_ACT("DELETE * FROM RES_CTL_MT2A WHERE NOTEST=102 AND NOSEQ IN " +
                            "(SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>102 AND NOTEST>100)");
                // Test 103
                Process_103();
                // Test 104
                //Limite la valorisation pour éclusion des séjours avec doublons sauf cas autorisés
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 104 AS NOTEST,NOSEQ FROM 
                            (SELECT DISTINCT NOSEQ  FROM INFO_RSFB_ACE WHERE CODE ='ATU' GROUP BY NOSEQ HAVING COUNT(*)>1)");
                // Test 104 flags a stay with more than one ATU line or more than one FFM line. Two
                // ATU lines and one FFM line are enough.
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 104 AS NOTEST,NOSEQ FROM 
                            (SELECT DISTINCT NOSEQ  FROM INFO_RSFB_ACE WHERE CODE ='FFM' GROUP BY NOSEQ HAVING COUNT(*)>1)");
                // Stays already holding 101, 102 or 103 lose their 104 rows.
                o.doREQ_ACT("DELETE * FROM RES_CTL_MT2A WHERE NOTEST=104 AND NOSEQ IN " +
                            "(SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>104 AND NOTEST>100)");
                // Test 105
                //Séjours avec mauvaise combinaison de prestations FTN, FTG, FTR et ATU, FFM et SE
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 105 AS NOTEST,NOSEQ FROM 
                            (SELECT DISTINCT NOSEQ FROM INFO_RSFB_ACE 
                            WHERE INFO_RSFB_ACE.CODE NOT IN ('ATU','FFM','SE1','SE2','SE3','SE4','FTN','FTR','FTG','FSD','VDE'))");
                // Test 105 flags any stay with a line whose code is outside the allowed list, such
                // as a GHS line. A GHS-line stay already holds 102, so this delete then drops its
                // 105.
                o.doREQ_ACT("DELETE * FROM RES_CTL_MT2A WHERE NOTEST=105 AND NOSEQ IN " +
                            "(SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>105 AND NOTEST>100)");
                // Test 106
                //Séjours avec mauvaise combinaison de prestations ATU et FFM
                o.doREQ_ACT("DROP TABLE T1");
                o.doREQ_ACT("CREATE TABLE T1(NOSEQ TEXT(10))");
                // Each insert adds one row per NOSEQ having that code, because GROUP BY collapses
                // repeats. A count above 1 in T1 therefore means the stay has both ATU and FFM
                // lines.
                o.doREQ_ACT(@"INSERT INTO T1 SELECT NOSEQ FROM 
                            (SELECT DISTINCT NOSEQ  FROM INFO_RSFB_ACE WHERE CODE ='ATU' GROUP BY NOSEQ )");
                o.doREQ_ACT(@"INSERT INTO T1 SELECT NOSEQ FROM 
                            (SELECT DISTINCT NOSEQ  FROM INFO_RSFB_ACE WHERE CODE ='FFM' GROUP BY NOSEQ )");
                // A stay with three ATU lines and one FFM line still counts 2 and is flagged,
                // while one with only FFM lines counts 1.
                o.doREQ_ACT(@"INSERT INTO RES_CTL_MT2A SELECT 106 AS NOTEST,NOSEQ FROM 
                            (SELECT DISTINCT NOSEQ FROM T1 GROUP BY NOSEQ HAVING COUNT(*)>1)");
                o.doREQ_ACT("DELETE * FROM RES_CTL_MT2A WHERE NOTEST=106 AND NOSEQ IN " +
                            "(SELECT NOSEQ FROM RES_CTL_MT2A WHERE NOTEST<>106 AND NOTEST>100)");
                o.doREQ_ACT("DROP TABLE T1");
                //fin 106
                // Test 107-122
                Process_T107To122();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }

        //Rules process end module
        void PostProcess()
        {
            // Must run after every test has written RES_CTL_MT2A, because it counts once and never
            // revisits the table. Count(NOSEQ) counts rows, so EFF is the number of result rows
            // per code, not of distinct stays.
            try
            {
                //instanciation de la classe d'accès aux données
                BDLib o = new BDLib(this.ConnectionString);

                //création de la table de synthese SYNTH_CTL_MT2A
                o.doREQ_ACT(@"INSERT INTO SYNTH_CTL_MT2A 
								SELECT RES_CTL_MT2A.NOTEST, Count(RES_CTL_MT2A.NOSEQ) AS EFF
								FROM RES_CTL_MT2A GROUP BY RES_CTL_MT2A.NOTEST");
                // Adds a zero count for every labelled test with no result, so each label appears
                // in the report. A code recorded without a label is counted above but never
                // printed, because the report joins on LIB_CTL_MT2A.
                o.doREQ_ACT(@"INSERT INTO SYNTH_CTL_MT2A SELECT LIB_CTL_MT2A.NOTEST, 0 AS EFF
								FROM LIB_CTL_MT2A LEFT JOIN RES_CTL_MT2A ON LIB_CTL_MT2A.NOTEST = RES_CTL_MT2A.NOTEST 
                                WHERE (((RES_CTL_MT2A.NOSEQ) Is Null))");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }
        #endregion

        #region "Partie logs"
        /// <summary>
        /// Writes the report for codes below 100: a summary text with one block per labelled code
        /// and its count, and a semicolon-separated detail file with one line per flagged stay.
        /// Both files are deleted and recreated, so this must run before CreateLogACE, which
        /// appends to the same two files.
        /// </summary>
        void CreateLog()
        {
            OleDbConnection cn = new OleDbConnection(ConnectionString);
            OleDbCommand cmd = null;
            // The file names are fixed, so each run replaces the previous report in LogDirectory.
            string fsynth = this.LogDirectory + @"\ctl_mt2a.synth.log.txt";
            string fdetail = this.LogDirectory + @"\ctl_mt2a.detail.log.csv";

            // File.Delete does nothing when the file is absent. The directory exists because
            // ApplyRules creates it before any step runs.
            File.Delete(fsynth);
            File.Delete(fdetail);

            // The append argument is false, so the files start empty. Encoding.Default makes the
            // bytes written depend on the platform's default encoding.
            StreamWriter swsynth = new StreamWriter(fsynth, false, Encoding.Default);
            StreamWriter swdetail = new StreamWriter(fdetail, false, Encoding.Default);

            try
            {
                cn.Open();
                // The inner join with LIB_CTL_MT2A limits the summary to labelled codes.
                // NOTEST<100 leaves 101 to 122, 910 and 911 to CreateLogACE.
                cmd = new OleDbCommand(@"SELECT SYNTH_CTL_MT2A.NOTEST, LIB_CTL_MT2A.LIBELLE, SYNTH_CTL_MT2A.EFF
										FROM SYNTH_CTL_MT2A INNER JOIN LIB_CTL_MT2A ON SYNTH_CTL_MT2A.NOTEST = LIB_CTL_MT2A.NOTEST
										WHERE SYNTH_CTL_MT2A.NOTEST<100 ORDER BY SYNTH_CTL_MT2A.NOTEST", cn);
                OleDbDataReader dr = cmd.ExecuteReader();

                swsynth.WriteLine("---------------------------------------------------------------------------------------------");
                swsynth.WriteLine("DETECTION DES SEJOURS NON PRIS EN COMPTE DANS LA VALORISATION HORS ATU, FFM, FSD, VDE et SE");
                swsynth.WriteLine("---------------------------------------------------------------------------------------------");
                while (dr.Read())
                {
                    swsynth.WriteLine("*** Test n°{0} : {1} ***", dr["NOTEST"].ToString(), dr["LIBELLE"].ToString());
                    swsynth.WriteLine("=> Nb de séjours détectés : {0}", dr["EFF"].ToString());
                    swsynth.WriteLine();
                }
                dr.Close();
                // The summary writer is closed once its section is written. The finally closes it
                // again, which StreamWriter allows, to cover a failure before this point.
                swsynth.Close();

                // Each result row is joined with INFO_TRA and INFO_RSA on NOSEQ. A flagged stay
                // missing from either table is left out of the file, and one with several matching
                // rows appears once per combination.
                cmd.CommandText = @"SELECT RES_CTL_MT2A.NOTEST, INFO_TRA.NUMRSS,INFO_TRA.ADMNOSEJ,INFO_RSA.GHM
									FROM (RES_CTL_MT2A INNER JOIN INFO_TRA ON RES_CTL_MT2A.NOSEQ = INFO_TRA.NOSEQ) 
                                    INNER JOIN INFO_RSA ON INFO_TRA.NOSEQ = INFO_RSA.NOSEQ
									WHERE RES_CTL_MT2A.NOTEST<100 ORDER BY RES_CTL_MT2A.NOTEST, INFO_TRA.NUMRSS";
                dr = cmd.ExecuteReader();
                swdetail.WriteLine("Hors FFM, ATU et SE");
                swdetail.WriteLine("NUMTEST;NUMRSS;NUMADMIN;GHM");

                while (dr.Read())
                {
                    // NUMRSS and ADMNOSEJ are written inside double quotes, while NOTEST and GHM
                    // are not.
                    swdetail.WriteLine("{0};\"{1}\";\"{2}\";{3}", dr["NOTEST"].ToString(), dr["NUMRSS"].ToString(), dr["ADMNOSEJ"].ToString(), dr["GHM"].ToString());
                }
                dr.Close();
                swdetail.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
            finally
            {
                // The finally also runs after a failure, closing both writers and the connection
                // whatever point the method reached.
                if (swsynth != null) swsynth.Close();
                if (swdetail != null) swdetail.Close();
                if (cmd != null) cmd.Dispose();
                if (cn != null)
                {
                    cn.Close();
                    cn.Dispose();
                }
            }
        }

        //CreateLog version ACE
        void CreateLogACE()
        {
            // Appends the report for codes above 100 to the files CreateLog just wrote: line
            // counts per code, per-test counts, then one detail line per flagged invoice. Because
            // it opens in append mode, it relies on CreateLog having reset both files in the same
            // run.
            OleDbConnection cn = new OleDbConnection(ConnectionString);
            OleDbCommand cmd = null;
            string fsynth = this.LogDirectory + @"\ctl_mt2a.synth.log.txt";
            string fdetail = this.LogDirectory + @"\ctl_mt2a.detail.log.csv";

            StreamWriter swsynth = new StreamWriter(fsynth, true, Encoding.Default);
            StreamWriter swdetail = new StreamWriter(fdetail, true, Encoding.Default);

            try
            {
                cn.Open();

                swsynth.WriteLine("-------------------------------------------------------------------------------------------");
                swsynth.WriteLine("   DETECTION DES SEJOURS NON PRIS EN COMPTE DANS LA VALORISATION ATU, FFM, FSD, VDE et SE");
                swsynth.WriteLine("-------------------------------------------------------------------------------------------");
                swsynth.WriteLine();

                // calcul du nombre d'ATU, FFM, SE
                cmd = new OleDbCommand(" SELECT SUM(IIF(CODE='FFM', 1, 0)) AS NBFFM," +
                                       "        SUM(IIF(CODE='ATU', 1, 0)) AS NBATU," +
                                       "        SUM(IIF(CODE='SE1', 1, 0)) AS NBSE1," +
                                       "        SUM(IIF(CODE='SE2', 1, 0)) AS NBSE2," +
                                       "        SUM(IIF(CODE='SE3', 1, 0)) AS NBSE3," +
                                       "        SUM(IIF(CODE='SE4', 1, 0)) AS NBSE4," +
                                       "        SUM(IIF(CODE='FSD', 1, 0)) AS NBFSD," +
                                       "        SUM(IIF(CODE='VDE', 1, 0)) AS NBVDE" +
                                       " FROM INFO_RSFB_ACE", cn);
                OleDbDataReader dr = cmd.ExecuteReader();
                // An aggregate query without GROUP BY returns one row even on an empty table, so
                // Read finds a row. Sums over no rows come back as Null, which DBValueToInt turns
                // into 0.
                dr.Read();
                int nbFFM = DBValueToInt(dr["NBFFM"]);
                int nbATU = DBValueToInt(dr["NBATU"]);
                int nbSE1 = DBValueToInt(dr["NBSE1"]);
                int nbSE2 = DBValueToInt(dr["NBSE2"]);
                int nbSE3 = DBValueToInt(dr["NBSE3"]);
                int nbSE4 = DBValueToInt(dr["NBSE4"]);
                int nbFSD = DBValueToInt(dr["NBFSD"]);
                int nbVDE = DBValueToInt(dr["NBVDE"]);
                dr.Close();

                cmd.CommandText = " SELECT SUM(IIF(CODE='FSD', 1, 0)) AS NBFSD," +
                                  "        SUM(IIF(CODE='VDE', 1, 0)) AS NBVDE" +
                                  " FROM INFO_RSFC_ACE";
                dr = cmd.ExecuteReader();
                dr.Read();
                // FSD and VDE lines can also sit in INFO_RSFC_ACE, so their counts add both
                // tables. Three FSD lines in INFO_RSFB_ACE and two in INFO_RSFC_ACE print as 5.
                nbFSD += DBValueToInt(dr["NBFSD"]);
                nbVDE += DBValueToInt(dr["NBVDE"]);
                dr.Close();

                swsynth.WriteLine(string.Format("Nombre FFM : {0}", nbFFM));
                swsynth.WriteLine(string.Format("Nombre ATU : {0}", nbATU));
                swsynth.WriteLine(string.Format("Nombre SE1 : {0}", nbSE1));
                swsynth.WriteLine(string.Format("Nombre SE2 : {0}", nbSE2));
                swsynth.WriteLine(string.Format("Nombre SE3 : {0}", nbSE3));
                swsynth.WriteLine(string.Format("Nombre SE4 : {0}", nbSE4));
                swsynth.WriteLine(string.Format("Nombre FSD : {0}", nbFSD));
                swsynth.WriteLine(string.Format("Nombre VDE : {0}", nbVDE));
                swsynth.WriteLine();

                // NOTEST>100 picks 101 to 122, and 910 and 911 as well when they have a label and
                // a count.
                cmd.CommandText = @"SELECT SYNTH_CTL_MT2A.NOTEST, LIB_CTL_MT2A.LIBELLE, SYNTH_CTL_MT2A.EFF
										FROM SYNTH_CTL_MT2A INNER JOIN LIB_CTL_MT2A ON SYNTH_CTL_MT2A.NOTEST = LIB_CTL_MT2A.NOTEST
										WHERE SYNTH_CTL_MT2A.NOTEST>100 ORDER BY SYNTH_CTL_MT2A.NOTEST";
                dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    swsynth.WriteLine("*** Test n°{0} : {1} ***", dr["NOTEST"].ToString(), dr["LIBELLE"].ToString());
                    swsynth.WriteLine("=> Nb de séjours détectés : {0}", dr["EFF"].ToString());
                    swsynth.WriteLine();
                }
                dr.Close();
                swsynth.Close();

                // Detail lines go through INFO_FACT on NOINDEX. They read both the moved *_ACE
                // tables and the remaining INFO_RSFB and INFO_RSFC, so a NOSEQ whose lines are
                // split between them is still found. UNION removes duplicate lines across the four
                // branches.
                cmd.CommandText = @"SELECT distinct RES_CTL_MT2A.NOTEST, INFO_FACT.NUMFACT,INFO_FACT.NUMIMMA,INFO_FACT.CLEIMMA,INFO_FACT.RANG
                                    FROM RES_CTL_MT2A,INFO_RSFB_ACE, INFO_FACT
                                    WHERE INFO_FACT.NOINDEX=INFO_RSFB_ACE.NOINDEX 
                                    AND RES_CTL_MT2A.NOSEQ = INFO_RSFB_ACE.NOSEQ 
                                    AND RES_CTL_MT2A.NOTEST>100 ORDER BY RES_CTL_MT2A.NOTEST
                                    UNION
                                    SELECT distinct RES_CTL_MT2A.NOTEST, INFO_FACT.NUMFACT,INFO_FACT.NUMIMMA,INFO_FACT.CLEIMMA,INFO_FACT.RANG
                                    FROM RES_CTL_MT2A,INFO_RSFB, INFO_FACT
                                    WHERE INFO_FACT.NOINDEX=INFO_RSFB.NOINDEX 
                                    AND RES_CTL_MT2A.NOSEQ = INFO_RSFB.NOSEQ 
                                    AND RES_CTL_MT2A.NOTEST>100 ORDER BY RES_CTL_MT2A.NOTEST
                                    UNION
                                    SELECT distinct RES_CTL_MT2A.NOTEST, INFO_FACT.NUMFACT,INFO_FACT.NUMIMMA,INFO_FACT.CLEIMMA,INFO_FACT.RANG
                                    FROM RES_CTL_MT2A,INFO_RSFC_ACE, INFO_FACT
                                    WHERE INFO_FACT.NOINDEX=INFO_RSFC_ACE.NOINDEX 
                                    AND RES_CTL_MT2A.NOSEQ = INFO_RSFC_ACE.NOSEQ 
                                    AND RES_CTL_MT2A.NOTEST>100 ORDER BY RES_CTL_MT2A.NOTEST
                                    UNION
                                    SELECT distinct RES_CTL_MT2A.NOTEST, INFO_FACT.NUMFACT,INFO_FACT.NUMIMMA,INFO_FACT.CLEIMMA,INFO_FACT.RANG
                                    FROM RES_CTL_MT2A,INFO_RSFC, INFO_FACT
                                    WHERE INFO_FACT.NOINDEX=INFO_RSFC.NOINDEX 
                                    AND RES_CTL_MT2A.NOSEQ = INFO_RSFC.NOSEQ 
                                    AND RES_CTL_MT2A.NOTEST>100 ORDER BY RES_CTL_MT2A.NOTEST";
              
                dr = cmd.ExecuteReader();
                swdetail.WriteLine("FFM, ATU et SE");
                swdetail.WriteLine("NUMTEST;NUMFACT;NUMIMMA;CLEIMMA;RANG");

                while (dr.Read())
                {
                    // NUMFACT, NUMIMMA and RANG are written inside double quotes, while NOTEST and
                    // CLEIMMA are not.
                    swdetail.WriteLine("{0};\"{1}\";\"{2}\";{3};\"{4}\""
                        , dr["NOTEST"].ToString()
                        , dr["NUMFACT"].ToString()
                        , dr["NUMIMMA"].ToString()
                        , dr["CLEIMMA"].ToString()
                        , dr["RANG"].ToString()
                        );
                }
                dr.Close();
                swdetail.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
            finally
            {
                if (swsynth != null) swsynth.Close();
                if (swdetail != null) swdetail.Close();
                if (cmd != null) cmd.Dispose();
                if (cn != null)
                {
                    cn.Close();
                    cn.Dispose();
                }
            }
        }

        /// <summary>
        /// Turns a reader value into an int, giving 0 for null and for DBNull.Value. Any other
        /// value goes through Convert.ToInt32, which throws on text that is not a number and on
        /// values outside the int range.
        /// </summary>
        private int DBValueToInt(object _value)
        {
            if (_value != null && !DBNull.Value.Equals(_value))
                return Convert.ToInt32(_value);
            else
                return 0;
        }
        #endregion

        /// <summary>
        /// Application des regles et génération du document de resultat final.
        /// </summary>
        public void ApplyRules()
        {
            // Runs the steps in their only working order: tables and labels, ACE split, main
            // tests, ACE tests, counts, then the two reports. Each step reads tables the earlier
            // ones wrote, and several delete rows written before them, so reordering or skipping a
            // step changes the results. A failure at any step stops the run with the exception's
            // message.
            try
            {
                // The report methods write into this directory, so it must exist before CreateLog
                // deletes and reopens the files there.
                if (!Directory.Exists(this.LogDirectory))
                    Directory.CreateDirectory(this.LogDirectory);

                this.Preprocess();
                this.PreprocessACE();
                this.Process();
                this.ProcessACE();
                this.PostProcess();
                this.CreateLog();
                this.CreateLogACE();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }
    }
}
