/*
 * Stores WtdSaveData as a BinaryFormatter file named save_data.sav under
 * Application.persistentDataPath, inside a subfolder named by the Steam user ID when Steam is
 * initialized. LoadData calls its callback before returning, passing a default WtdSaveData if the
 * file is missing or reading it throws. Save replaces the file and logs any failure.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Steamworks;
using UnityEngine;

public class SteamSaveDataFileManager : SaveDataManager.ISaveDataFileHandler
{
    private string _userID;

    public SteamSaveDataFileManager() 
    {
        // If Steam is not initialized or the call throws, _userID stays null and the shared root
        // path is used.
        try {
            if (SteamManager.Initialized) {
            _userID = SteamUser.GetSteamID().ToString();
            }
        }
        catch (Exception)
        {
        }
    }

    private string GetSaveDataPath() 
    {
        string path = Application.persistentDataPath + Path.DirectorySeparatorChar;
        if (_userID != null) {
            path += _userID + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
        }
        path += "save_data.sav";  
        return path;
    }

    public void LoadData(SaveDataManager.SaveDataLoadedEvent callback)
    {
        WtdSaveData data = new WtdSaveData();
        
        string saveDataPath = GetSaveDataPath();
        if (File.Exists(saveDataPath))
        {
            try
            {
                using (FileStream stream = new FileStream(saveDataPath, FileMode.Open))
                {
                    data = new BinaryFormatter().Deserialize(stream) as WtdSaveData;
                }
            }
            catch (Exception)
            {
            }
        } else
        {
            // Runs only when no save file exists yet, which sets the window resolution on a first
            // start.
            FixAspectRatioCamera.SetInitialStandalonResolution();
        }

        callback(data);
    }
    
    public void Save(WtdSaveData data)
    {
        try
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using FileStream stream = new FileStream(GetSaveDataPath(), FileMode.Create);

            formatter.Serialize(stream, data);
            stream.Close();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
