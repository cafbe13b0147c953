/*
 * Saves and restores the block editor's grid. SerializeProject turns the grid's blocks and links
 * into a SerializableProject, which is written with BinaryFormatter and read back through WWW into
 * the static prj. The grid is rebuilt either by a coroutine, one object per frame, or step by step
 * through GetNextSerializedObject, which merges blocks and links by orderIdentifier using the
 * static cursors nb and nl. Procedure logic goes to '#'-separated .lgc text files that
 * ProcedureLogicManager reads. Static helpers also manage the per-robot current_ folder and the
 * programs_section copies taken from StreamingAssets, and rely on instance, which Awake sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.UI;
using SimpleJSON;
using Tutorial;

namespace Game
{
    public class SchemeSerializer : MonoBehaviour
    {
        /// <summary>
        /// Prefix under a Resources folder; prefabs load as graphic_block/&lt;prefabName&gt;.
        /// </summary>
        private static string pathPrefab = "graphic_block/";

        //raycaster on the grid
        public GraphicRaycaster gridRaycaster;
        
        /// <summary>
        /// Set in Awake; static helpers such as SerializePrjOnDisk and ReloadProcedures reach the
        /// component through it.
        /// </summary>
        private static SchemeSerializer instance;        

        //project's scheme read from file
        private static SerializableProject prj;

        //used for step by step deserialization
        private static int nb, nl;

        public SerializableProject Project
        {
            get { return prj; }
            set { prj = value; }
        }

        //number of blocks and link copied, returned by the scheme serializer
        public int[] Bookmark
        {
            get
            {
                // A new array is built on each read, so changing it does not move the cursors.
                return new int[] { nb, nl };
            }
            set
            {
                nb = value[0];
                nl = value[1];
            }
        }

        public SerializableProject SerializeProject()
        {
            // This local prj shadows the static field, so serializing alone does not replace the
            // project being replayed.
            SerializableProject prj = new SerializableProject();

            //save blocks information
            foreach (Block b in BlockGrid.instance.blockList)
            {
                SerializedBlock sb = new SerializedBlock();
                sb.position = b.GetCurrentPosition();
                sb.prefabName = b.prefabName;
                sb.orderIdentifier = b.orderIdentifier;
                sb.localScale = b.transform.localScale;
                sb.parameters = null;
                GraphicBlock gb = b.GetComponent<GraphicBlock>();
                if (gb != null)
                    sb.parameters = gb.GetParamsGraphicBlock();

                prj.blocks.Add(sb);
            }
            
            //save links informations
            foreach (LinkSlot slot in LinkManager.activeLinks.Keys)
            {
                SerializedLink link = new SerializedLink();

                link.slotIndex1 = slot.transform.GetSiblingIndex();
                // slotParent is the index of the slot's block in blockList, and slotIndex its
                // sibling index, which GetLinkSlot later uses as a child index.
                link.slotParent1 = BlockGrid.instance.blockList.IndexOf(slot.transform.parent.gameObject.GetComponent<Block>());
                link.slotIndex2 = LinkManager.activeLinks[slot].transform.GetSiblingIndex();
                link.slotParent2 = BlockGrid.instance.blockList.IndexOf(LinkManager.activeLinks[slot].transform.parent.gameObject.GetComponent<Block>());

                link.orderIdentifier = slot.orderIdentifier;

                prj.links.Add(link);
            }

            //sort objects by orderIdentifier (useful to retrieve the previous scheme state)
            List<SerializedBlock> listOrder = new List<SerializedBlock>(prj.blocks);
            // listOrder keeps the unsorted blockList order that slotParent refers to. Later code
            // takes the last entry as the largest orderIdentifier and merges both lists by it, so
            // both sorts must leave them in ascending orderIdentifier.
            prj.blocks.Sort(new BComparer());
            prj.links.Sort(new LComparer());            

            //links point at blocks in the sorted order, the one they are placed in on load
            foreach (SerializedLink link in prj.links)
            {
                // Example: blockList holds A (order 5) then B (order 2). A link on A has
                // slotParent 0, so listOrder[0] is A; after sorting to B, A, slotParent becomes 1.
                link.slotParent1 = prj.blocks.IndexOf(listOrder[link.slotParent1]);
                link.slotParent2 = prj.blocks.IndexOf(listOrder[link.slotParent2]);
            }

            // Resets the replay cursors to the start of the project.
            nb = nl = 0;

            return prj;
        }

        public void DeserializeProject()
        {
            //disable the menu
            if(gridRaycaster != null)
                gridRaycaster.enabled = false;

            // The raycaster stays disabled until the coroutine ends, so the grid cannot be clicked
            // while objects are still being placed.
            StartCoroutine(DeserializeProjectCoroutine());
        }

        IEnumerator DeserializeProjectCoroutine()
        {

            //clear grid before deserialize
            BlockGrid.instance.ClearAll();

            // Every block is placed before any link, because GetLinkSlot finds a link's blocks by
            // index in blockList.
            foreach (SerializedBlock sb in prj.blocks)
            {
                DeserializeBlock(sb);
                yield return new WaitForEndOfFrame();   
            }

            foreach (SerializedLink l in prj.links)
            {
                DeserializeLink(l);
                yield return new WaitForEndOfFrame();
            }
                        
            // Moving the cursors to the end leaves nothing for DeserializeNextStep after a full
            // load.
            nb = prj.blocks.Count;
            nl = prj.links.Count;

            int maxIndexB = 0, maxIndexL = 0;

            if (prj.blocks.Count > 0)
                maxIndexB = prj.blocks[prj.blocks.Count - 1].orderIdentifier;

            if (prj.links.Count > 0)
                maxIndexL = prj.links[prj.links.Count - 1].orderIdentifier;

            // New items continue after the highest restored identifier: last block 7 and last link
            // 9 give 10, and an empty project gives 1.
            BlockGrid.globalIndex = Mathf.Max(maxIndexB, maxIndexL) + 1;

            //enable the menu
            if (gridRaycaster != null)
                gridRaycaster.enabled = true;

        }

        public void DeserializeNextStep()
        {            
            object step = GetNextSerializedObject();
            
            // Nothing happens once both lists are used up.
            if(step == null)
                return;

            if(step is SerializedLink)
                DeserializeLink(step as SerializedLink);
            else
                DeserializeBlock(step as SerializedBlock);

            StepDone(step);            
        }

        public void StepDone(object o)
        {

            if(o is SerializedLink)
                nl++;
            else
                nb++;
        }

        public GameObject InstantiateBlock(SerializedBlock sb)
        {
            // Only instantiates the prefab under the grid; position, scale and identifier are left
            // to the caller.
            GameObject block = Instantiate(Resources.Load<GameObject>(pathPrefab + sb.prefabName), BlockGrid.instance.transform);
            return block;
        }

        void DeserializeBlock(SerializedBlock b)
        {

            Debug.Log(b);

            GameObject block = Instantiate(Resources.Load<GameObject>(pathPrefab + b.prefabName), BlockGrid.instance.transform);

            Block bComponent = block.GetComponent<Block>();

            bComponent.ManualPlace(b.position);
            block.transform.localScale = b.localScale;
            bComponent.orderIdentifier = b.orderIdentifier;

            if (bComponent.GetBlockType() == Block.BlockType.PROCEDURE)
            {
                ProcedureLogicManager ploader = block.GetComponent<ProcedureLogicManager>();
                if(ploader != null)
                {                    
                    // The id comes from the newly instantiated prefab, because LoadGraphicBlock
                    // runs only afterwards. The logic file read is P<id+1>.lgc.
                    int loaded = (int)ploader.GetParamsForGraphicBlock()[0];
                    
                    DeserializeProcedureLogic(loaded + 1, ploader);
                }
            }
            if (b.parameters != null)
            {                
                block.GetComponent<GraphicBlock>().LoadGraphicBlock(b.parameters);
            }

            
        }

        LinkSlot GetLinkSlot(int slotParent, int slotIndex)
        {
            // Returns null when either index is past the end of the block list or of the block's
            // children.
            if (BlockGrid.instance.blockList.Count <= slotParent) return null;
            Block block = BlockGrid.instance.blockList[slotParent];
            if (block.transform.childCount <= slotIndex) return null;
            return block.transform.GetChild(slotIndex).GetComponent<LinkSlot>();
        }
            

        void DeserializeLink(SerializedLink l)
        {
            // The global index is set to the saved identifier before the clicks that build the
            // link.
            BlockGrid.globalIndex = l.orderIdentifier;

            LinkSlot slot1 = GetLinkSlot(l.slotParent1, l.slotIndex1);

            //If the slot is null or it already has a link (highly unprobable)
            if (slot1 == null || slot1.orderIdentifier != -1) return;
            // The link is rebuilt by clicking the two slots in turn.
            slot1.ClickCallback(null);


            LinkSlot slot2 = GetLinkSlot(l.slotParent2, l.slotIndex2);
            //If the slot is null or it already has a link (highly unprobable)
            if(slot2 == null || slot2.orderIdentifier != -1) 
            {
                slot1.ClickCallback(null);
                return;
            }
            slot2.ClickCallback(null);
        }

        public LinkSlot[] GetDeserializeLinkSlots(SerializedLink l)
        {
            LinkSlot[] ls = new LinkSlot[2];
            // Same lookup as GetLinkSlot, but without its range checks.
            ls[0] = BlockGrid.instance.blockList[l.slotParent1].transform.GetChild(l.slotIndex1).GetComponent<LinkSlot>();
            ls[1] = BlockGrid.instance.blockList[l.slotParent2].transform.GetChild(l.slotIndex2).GetComponent<LinkSlot>();

            return ls;
        }

        public object GetNextSerializedObject()
        {

            if (prj == null || (nb >= prj.blocks.Count && nl >= prj.links.Count))
                return null;

            if (nb >= prj.blocks.Count)
                return prj.links[nl];
            
            if (nl >= prj.links.Count)
                return prj.blocks[nb];

            // A link goes first only when its identifier is strictly lower, so a tie picks the
            // block. Example: block order 3 at nb and link order 2 at nl returns the link.
            if (prj.links[nl].orderIdentifier < prj.blocks[nb].orderIdentifier)
                return prj.links[nl];

            return prj.blocks[nb];
        }

        public static void SerializePrjOnDisk(string fileName, params object[] extraData)
        {
            prj = instance.SerializeProject();
            // extraData is stored with the project and comes back through ExtraData after loading.
            // SaveCurrentState stores the robot name, and procedure files are read as holding
            // their name at index 0.
            prj.data = extraData;
            instance.SaveOnDisk(fileName);
        }

        void SaveOnDisk(string fileName)
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Create(fileName);
            bf.Serialize(file, prj);
            file.Close();
        }

        public static string UrlFile(string fname)
        {
            string result = fname;

            //If fname is not from StreamingAssets (jar), then add "file://" prefix and convert the slashes
            if (!fname.Contains("jar"))
                result = "file://" + fname.Replace("\\", "/");

            return result;
        }

        public static bool DeserializePrjFromDisk(string fileName, bool load = true)
        {
            // The loop below spins until the request completes, so the caller is blocked for the
            // whole read.
            WWW request = new WWW(UrlFile(fileName));

            while (!request.isDone) ;

            if(request.error != null)
            {

                return false;
            }                

            BinaryFormatter bf = new BinaryFormatter();



            Stream dataToRead = new MemoryStream(request.bytes);
            // An empty file only logs an error; prj keeps its previous value and the method still
            // returns true.
            if(dataToRead.Length == 0)
            {
                Debug.LogError("File vuoto!");

            }
            else
            {
                prj = (SerializableProject)bf.Deserialize(dataToRead);
                Debug.Log("PRJ BLOCKS ---> " + prj.blocks.Count);
                
            }
             
            dataToRead.Close();

            // The cursors restart at zero so a step-by-step replay begins at the first object.
            nb = nl = 0;
                        
            // With load false only prj is replaced, which ReloadProcedures uses to read a
            // procedure's name without touching the grid.
            if (load)
                instance.DeserializeProject();

            return true;
        }

        //returns the strings saved in the prj file
        public static object[] ExtraData()
        {
            return prj.data;
        }

        //experimental tutorial
        public void CreateTutorialGuide()
        {
            //clear grid            
            BlockGrid.instance.ClearAll();
            nb = nl = 0;

            object elem = GetNextSerializedObject();
            string tutorialSteps = "{\n\t\"steps\":[\n";

            while(elem != null)
            {
                string tutStep = "{\n";

                // Each step records the object's ToString() as its what field, followed by an
                // empty tutorials array.
                tutStep += "\t\t\"what\":\"" + elem.ToString() + "\",";

                //empty array for tutorials
                tutStep += "\n\t\t\"tutorials\":[\n\t\t]";

                tutStep += "\n\t},\n";

                //load next step
                DeserializeNextStep();
                elem = GetNextSerializedObject();

                tutorialSteps += "\t" + tutStep;
            }

            //removing last comma (if not, json syntax error)
            tutorialSteps = tutorialSteps.TrimEnd(',', '\n');

            // Every step ends in a comma and a newline; trimming both characters off the last one
            // lets the array close right after its brace.
            tutorialSteps += "\n\t]\n}";
        
            // StreamWriter replaces any earlier newTutorial.tut in persistentDataPath.
            string path = Application.persistentDataPath + "/newTutorial.tut";
            //Write some text to the file
            using (StreamWriter writer = new StreamWriter(path))
            {
                writer.Write(tutorialSteps);
                writer.Close();
            }

            int maxIndexB = 0, maxIndexL = 0;

            if (prj.blocks.Count > 0)
                maxIndexB = prj.blocks[prj.blocks.Count - 1].orderIdentifier;

            if (prj.links.Count > 0)
                maxIndexL = prj.links[prj.links.Count - 1].orderIdentifier;

            // Same rule as in the coroutine: new items continue after the highest restored
            // identifier.
            BlockGrid.globalIndex = Mathf.Max(maxIndexB, maxIndexL) + 1;

        }
        
        /// <summary>
        /// Experimental tutorial loading
        /// </summary>
        public static JSONNode LoadTutorial(string fileName)
        {
            WWW request = new WWW(UrlFile(fileName));

            while (!request.isDone) ;

            // A read error returns null; otherwise the root node parsed by SimpleJSON is returned.
            if (request.error != null)
                return null;

            JSONNode root = JSON.Parse(request.text);
            return root;
        }

        void Awake()
        {
            instance = this;
        }

        void Update()
        {
            // Ctrl+T snapshots the current grid into prj and then rebuilds it step by step while
            // writing the guide.
            if (Input.GetKeyUp(KeyCode.T))
            {
                if(Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl))
                {
                    prj = SerializeProject();
                    CreateTutorialGuide();
                }
            }
        }

        //----------------------------------------------------------------------------------------------
        //------------------------second version, programs holded into individual files
        //----------------------------------------------------------------------------------------------

        public static void SaveCurrentState()
        {
            // Each robot has its own current_<ROBOT> folder, holding current.lab, the .prc
            // procedures and a logic subfolder.
            string folder = Application.persistentDataPath + "/current_" + GUI_Crea.ROBOT + "/";
            string path = folder + "current.lab";

            System.IO.Directory.CreateDirectory(folder);

            // While a tutorial activity runs, the folder is still created but nothing is saved.
            if(!BlockProgramTutorial.isActivity)
                 SerializePrjOnDisk(path, GUI_Crea.ROBOT);
        }

        public static void ReloadPreviousState()
        {
            string folder = Application.persistentDataPath;
            folder += "/current_" + GUI_Crea.ROBOT + "/";

            if (Directory.Exists(folder))
            {
                string prjPath = folder + "current.lab";

                if (!File.Exists(prjPath))
                {
                    return;
                }

                // Procedures load first because each DeserializePrjFromDisk replaces the static
                // prj. Loading the main project last leaves it in prj for the rebuild coroutine,
                // which keeps reading prj over later frames.
                ReloadProcedures(folder);

                DeserializePrjFromDisk(prjPath);                
            }            
        }

        //reload the serialized procedures in the targetted directory
        public static void ReloadProcedures(string dir)
        {
            GUI_Crea.InitProcedures();

            FileInfo[] programs = instance.GetSerializedProcedures(dir);

            if (programs != null)
            {
                foreach (FileInfo finfo in programs)
                {
                    DeserializePrjFromDisk(finfo.FullName, false);
                    string procName = (string)ExtraData()[0];
                    // The number is the single character before .prc: P3.prc has length 6, index 1
                    // holds 3, so procedureNames[2] is set and ProcedureDrag gets 3. Only one
                    // digit is read.
                    int numProc = System.Convert.ToInt32(finfo.Name.Substring(finfo.Name.Length - 5, 1));

                    GUI_Crea.procedureNames[numProc - 1] = procName;

                    GUI_TabManager.s_current.ProcedureDrag(numProc, true);
                }
            }
        }

        //reload a single procedure from the targetted directory
        public static void ReloadSingleProcedure(string dir, int i)
        {
            if (i < 0) return;

            // i is zero-based, so 0 loads P1.prc. dir is joined without a separator and must end
            // with one.
            string prcFullPath = dir + "P" + (i+1) + ".prc";

            Debug.Log("prcFullPath " + prcFullPath);

            DeserializePrjFromDisk(prcFullPath, false);
            
            string procName = (string)ExtraData()[0];

            int numProc = i + 1; 

            GUI_Crea.procedureNames[numProc - 1] = procName;
            GUI_TabManager.s_current.ProcedureDrag(numProc, true);
        }

        public static void DeleteProjectFolder(string programName)
        {
            string programFolder = Application.persistentDataPath;
            programFolder += "/programs_section/" + programName + "/";

            if (Directory.Exists(programFolder))
                Directory.Delete(programFolder, true);

            // The folder is gone by now, so GetSerializedProcedures returns null and only
            // GUI_Crea.InitProcedures takes effect.
            ReloadProcedures(programFolder);

        }

        public static void DeleteCurrentFolder()
        {
            string folder = Application.persistentDataPath;
            folder += "/current_" + GUI_Crea.ROBOT + "/";

            if (Directory.Exists(folder))
                Directory.Delete(folder, true);

            // As in DeleteProjectFolder, the procedures are only reset.
            ReloadProcedures(folder);
        }

        public static void DeleteCurrentLabFile()
        {
            string folder = Application.persistentDataPath;
            folder += "/current_" + GUI_Crea.ROBOT + "/";

            if (Directory.Exists(folder))
                File.Delete(folder + "current.lab");

            // Only current.lab is removed, so the .prc files still in the folder are reloaded.
            ReloadProcedures(folder);
        }

        FileInfo[] GetSerializedProcedures(string programPath)
        {
            // A missing folder and a folder with no .prc files both give null, so callers check
            // only for null.
            if (!Directory.Exists(programPath))
                return null;

            DirectoryInfo di = new DirectoryInfo(programPath);
            FileInfo[] procRes = di.GetFiles("*.prc");

            if(procRes.Length > 0)
                return procRes;

            return null;
        }

        FileInfo[] GetSerializedLogic(string logicPath)
        {
            DirectoryInfo di = new DirectoryInfo(logicPath);
            FileInfo[] logicRes = di.GetFiles("*.lgc");

            // Null when the folder holds no .lgc files.
            if (logicRes.Length > 0)
                return logicRes;

            return null;
        }

        public static void SerializeProcedureLogic(string prcDir, int idProcedure)
        {
            string logicPath = prcDir + "/logic";
            if(!Directory.Exists(logicPath))
                Directory.CreateDirectory(logicPath);

            // Writes <prcDir>/logic/P<id>.lgc, one line per block of the grid.
            string path = logicPath + "/P" + idProcedure + ".lgc";

            StreamWriter writer = new StreamWriter(path);

            List<Block> bList = FindObjectOfType<BlockGrid>().blockList;

            if(bList.Count == 0)
                Debug.Log("Non è possibile salvare una procedura vuota");


            //needed for populate the logicList
            for (int i = 0; i < bList.Count; i++)
            {
                // Ids are the blocks' positions in blockList, assigned before any line is written
                // so that next and brother links can be written as ids.
                bList[i].GetComponent<LogicBlock>().Id = i;
            }

            foreach (Block b in bList)
            {
                LogicBlock lBlock = b.GetComponent<LogicBlock>();

                lBlock.CreateLogicFromBlock(b);

                // Line layout: id#type#params#nextId#brotherId, with -1 for a missing link.
                // Example: a MoveLogic at index 2 with intensity 0.5, next block 3 and no brother
                // gives 2#Game.MoveLogic#0.5#3#-1.
                writer.Write(lBlock.Id + "#");

                object[] p = lBlock.GetParamsForSerialize();
                System.Type classType = lBlock.GetType();
                                
                //conditional are different, cause BlockType.Type is not their real type
                if (!classType.Equals(typeof(ConditionLogic)))
                    writer.Write(lBlock.GetType() + "#");

                if(p != null)
                {

                    for (int i = 0; i < p.Length; i++)
                    {
                        LogicBlock p_logic = p[i] as LogicBlock;

                        if(classType.Equals(typeof(DiverterLogic)) )
                        {
                            // DiverterLogic writes its first parameter's StringToSerialize, then
                            // each further parameter as #<block id>.
                            if(i != 0)
                                writer.Write("#" + p_logic.Id);
                            else
                                writer.Write(p_logic.StringToSerialize());
                        }
                        else if(classType.Equals(typeof(ConditionLogic)))
                        {
                            // ConditionLogic has no type field, so its parameter's string follows
                            // the id directly and becomes field 1 on reading.
                            writer.Write(p_logic.StringToSerialize());
                        }
                        else if (classType.Equals(typeof(SoundLogic)))
                        {
                            // SoundLogic writes the block's own string once and ignores the other
                            // parameters.
                            writer.Write(lBlock.StringToSerialize());
                            break;
                        }
                        else if (classType.Equals(typeof(MotorLogic)))
                        {
                            writer.Write(p[i]);
                            // MotorLogic puts a separator after its first parameter only.
                            if(i == 0) writer.Write("#");
                        }
                        else
                        {
                            writer.Write(p[i]);
                        }
                    }
                }


                // With no parameters this leaves an empty field, as in 4#<type>##5#-1.
                writer.Write("#");

                if(lBlock.nextBlock != null)
                    writer.Write(lBlock.nextBlock.Id);
                else
                    writer.Write(-1);

                writer.Write("#");            

                if(lBlock.brotherBlock != null)
                    writer.Write(lBlock.brotherBlock.Id);
                else
                    writer.Write(-1);

                writer.WriteLine();
            }
            writer.Close();
        }

        public static void DeserializeProcedureLogic(int idProcedure, ProcedureLogicManager plm, string path = "")
        {
            string currentPath = Application.persistentDataPath;
            currentPath += "/current_" + GUI_Crea.ROBOT;

            //The logic is pre-created when loading a tutorial, because it can't be created in runtime
            if (BlockProgramTutorial.isActive)
            {
                // In a tutorial the file comes from the activity's folder in StreamingAssets
                // through UrlFile and a blocking WWW read, and the path argument is ignored.
                string activityPath = Application.streamingAssetsPath + "/Programs/" + BlockProgramTutorial.ACTIVITY;
                string cpath = UrlFile(activityPath + "/logic/P" + idProcedure + ".lgc");

                WWW pr = new WWW(cpath);
                while (!pr.isDone) ;

                Stream dataToRead = new MemoryStream(pr.bytes);
                StreamReader reader = new StreamReader(dataToRead);

                plm.BeginReadParameters(reader);

                return;
            }

            //otherwise, read it from it's scheme (or from a specified path)
            if (path.Length > 0 && Directory.Exists(path))
                currentPath = path;

            string filePath = currentPath + "/logic/P" + idProcedure + ".lgc";

            if (File.Exists(filePath))
            {
                StreamReader reader = new StreamReader(filePath);

                plm.BeginReadParameters(reader);
            }

        }

        public static void ReloadPrjsFromStreamingAssets(string namePattern, int numPrjs)
        {
            //*PATH WHERE ARE PLACED ALL PRJs AND FOLDERs
            string streaminAssetsPath = Application.streamingAssetsPath;

            //PATH WHERE WE COPY THE PROGRAMs stored in streamingAssets
            string pathToAcesss = Application.persistentDataPath;

            //FOR number of configured programs
            for (int i = 0; i < numPrjs; i++)
            {
                //*MATCH THE PRJ's NAME PATTERN with THE NUMBER (prgLogic3)
                string prjName = streaminAssetsPath + "/Programs/" + namePattern + (i + 1);
                // Example: namePattern prg and numPrjs 2 copy Programs/prg1 and Programs/prg2 into
                // programs_section/prg1 and programs_section/prg2.
                string torename = pathToAcesss + "/programs_section/" + namePattern + (i + 1);
                MoveProjectFiles(prjName, torename);
            }
        }

        public static void MoveProjectFiles(string src, string dest)
        {
            //PROJECT 1 NOT EXIST BECAUSE WE ARE IN ANOTHER ACTIVITY
            if (!Directory.Exists(src)) return;

            //DELETING THE FOLDER WHERE I WANT TO ADD THE TUTORIAL'S PROGRAMs
            if (Directory.Exists(dest))
                Directory.Delete(dest, true);

            //CREATE THAT FOLDER
            Directory.CreateDirectory(dest);

            //* OVERWRITE LAB FILE
            DirectoryInfo di = new DirectoryInfo(src);
            // The first .lab file is copied, so src must contain one; an empty result makes the
            // index throw.
            FileInfo prjFile = di.GetFiles("*.lab")[0];

            string prjSrc = Path.Combine(src, prjFile.Name);
            string prjDest = Path.Combine(dest, prjFile.Name);
            File.Copy(prjSrc, prjDest);

            //GETTING PROGRAMS FILE .prc
            FileInfo[] prcFiles = instance.GetSerializedProcedures(src);
            // Without .prc files the copy stops here, so no logic files are copied either.
            if (prcFiles == null) return;

            CopyFiles(prcFiles, src, dest, true);


            //LOGIC .lgc
            FileInfo[] logicFiles = instance.GetSerializedLogic(src + "/logic");
            if (logicFiles == null) return;

            string destLogic = dest + "/logic/";
            if (logicFiles.Length > 0 && !Directory.Exists(destLogic))
                Directory.CreateDirectory(destLogic);

            CopyFiles(logicFiles, src + "/logic/", destLogic, true);
        }

        public static void CopyFiles(FileInfo[] files, string src, string dest, bool overwrite = true)
        {
            foreach (FileInfo f in files)
            {
                string srcFilename = Path.Combine(src, f.Name);
                string destFilename = Path.Combine(dest, f.Name);

                // Files keep their names; existing targets are replaced when overwrite is true.
                File.Copy(srcFilename, destFilename, overwrite);
            }
        }
    }
}
