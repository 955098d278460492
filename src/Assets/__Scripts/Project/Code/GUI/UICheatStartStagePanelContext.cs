/*
 * Modal cheat panel for picking a car, a race chain and stage order, and a level XML folder and
 * file before starting a custom race. On activation the XML paths are gathered from stage metas
 * before the dropdowns are filled, and each dropdown restores the last choice from
 * CustomStageCheatSaveData when that data is not empty. Changing the chain refills the stage-order
 * list, and changing the folder refills the file list; these listeners are added on activation and
 * removed on deactivation.
 */
using System;
using System.Collections.Generic;
using Command;
using DB;
using DB.Meta;
using SaveData;
using UI;
using UI.Context;
using UnityEngine;
using UnityEngine.UI;

public class UICheatStartStagePanelContext : BaseContext
{
	public string defaultXMLLevelsFolder;

	[Header("Dropdowns")]
	public Dropdown carDropdown;
	public Dropdown metaChainDropdown;
	public Dropdown metaStageOrderDropdown;
	public Dropdown levelXMLFolderDropdown;
	public Dropdown levelXMLFileDropdown;

	[DI.Dependency]
	private BaseModel m_model;
	[DI.Dependency]
	private SaveDataProxy m_saveData;

	private Dictionary< string , HashSet<string> > m_xmlPaths = new Dictionary<string , HashSet<string>>();

	#region Callbacks
	public override ContextPreferredOrder preferredDisplayOrder { get { return ContextPreferredOrder.ModalWindow; } }
	
	/// <summary>
	/// Option text is "id - name", with * marking hard-coded cars and ~ marking hidden ones, as in
	/// "12 - *name"; CarIdFromOption depends on this format.
	/// </summary>
	private static Dropdown.OptionData CarMetaToOption( PlayerCarMetaMivatro car )
	{
		var name = car.name;
		if ( car.isHardCodedCar )
		{
			name = "*" + car.name;
		}
		else if ( !car.isVisible )
		{
			name = "~" + car.name;
		}
		return new Dropdown.OptionData( string.Format( "{0} - {1}" , car.id , name ) );
	}

	/// <summary>
	/// Parses the text before the first space as the car id, leaving 0 when that text is not a
	/// number.
	/// </summary>
	private static int CarIdFromOption( Dropdown.OptionData option )
	{
		int result = 0;
		var strValue = option.text;
		int.TryParse( strValue.Substring( 0, strValue.IndexOf(" ") ), out result );
		return result;
	}

	private static Dropdown.OptionData GetOption( Dropdown dropdown )
	{
		return dropdown.options[ dropdown.value ];
	}

	private static string GetValue( Dropdown dropdown )
	{
		return GetOption( dropdown ).text;
	}

	public override void OnActivate()
	{
		base.OnActivate();

        PrepareXMLPaths();
        FillCarDropdown();
		FillStageMetaDropdowns();
		FillLevelXMLDropdowns();
    }


    public override void OnDeactivate()
    {
		metaChainDropdown.onValueChanged.RemoveAllListeners();
		levelXMLFolderDropdown.onValueChanged.RemoveAllListeners();

		base.OnDeactivate();
	}
    #endregion

    private CustomStageCheatSaveData GetSaveData()
    {
		return m_saveData.Get<CustomStageCheatSaveData>();
	}

    private void FillCarDropdown()
	{
		var allCar = CarServiceManager.allCars.ShallowCopy();
		// Cars are listed by ascending id, and the saved car is reselected by the id parsed from
		// each option.
		allCar.Sort( ( c1 , c2 ) => c1.id - c2.id );
		carDropdown.options = allCar.Map( CarMetaToOption );

		var saveData = GetSaveData();
		if ( !saveData.IsEmpty())
		{
			carDropdown.value = carDropdown.options.FindIndex( o => CarIdFromOption( o )== saveData.carId);
		}
    }

    private void FillStageMetaDropdowns()
    {
		var allChains = m_model.QueryAll<RaceChainMetaMivatro>();
		metaChainDropdown.onValueChanged.AddListener( OnChainsDropdownValueChange );
		metaChainDropdown.options = allChains.Map( chain => new Dropdown.OptionData( chain.id.ToString() ) );	

		var saveData = GetSaveData();
		if ( !saveData.IsEmpty() )
		{
			// The chain callback rebuilds the stage-order options and resets them to 0, so the
			// saved stage order has to be applied after it.
			int restoredChainId = UIUtils.SetDropdownValue( metaChainDropdown , saveData.chainId );
			OnChainsDropdownValueChange( restoredChainId );
			UIUtils.SetDropdownValue( metaStageOrderDropdown , saveData.stageOrder );
		}
		else
			OnChainsDropdownValueChange( 0 );
	}

    private void FillLevelXMLDropdownsUsingMivatro()
    {
		levelXMLFolderDropdown.options = m_xmlPaths.Keys.Map( dir => new Dropdown.OptionData( dir ) );
    }

	/// <summary>
	/// Groups each stage's levelResourcePath of the form folder/file into a map from folder to a
	/// set of files, trimming both parts. Empty paths and paths without exactly one slash are
	/// skipped, and duplicates collapse in the set: "a/b" adds b under a, while "a/b/c" is ignored.
	/// </summary>
	private void PrepareXMLPaths()
	{
		var allStages = m_model.QueryAll<StageMetaMivatro>();
		char[] pathSep = { '/' };

		m_xmlPaths = new Dictionary<string, HashSet<string>>();

		foreach ( StageMetaMivatro stage in allStages )
		{
			if ( string.IsNullOrEmpty( stage.levelResourcePath ) )
				continue;
			string[] p = stage.levelResourcePath.Split( pathSep );
			if ( p.Length != 2 )
				continue;
			string folder = p[ 0 ].Trim();
			string file = p[ 1 ].Trim();
			if ( !m_xmlPaths.ContainsKey( folder ) )
				m_xmlPaths.Add( folder , new HashSet<string>() );
			m_xmlPaths[ folder ].Add( file );
		}
	}

    private void FillLevelXMLDropdowns()
    {
		FillLevelXMLDropdownsUsingMivatro();
		levelXMLFolderDropdown.onValueChanged.AddListener( OnLevelFoldersDropdownValueChange );

		var saveData = GetSaveData();
		if ( !saveData.IsEmpty() )
		{
			int restoredXmlFolder = UIUtils.SetDropdownValue( levelXMLFolderDropdown, saveData.folderName);
			OnLevelFoldersDropdownValueChange( restoredXmlFolder );
			UIUtils.SetDropdownValue( levelXMLFileDropdown , saveData.fileName );
		}
		else 
			OnLevelFoldersDropdownValueChange( 0 );
    }

	/// <summary>
	/// Selects the folder option whose text equals defaultXMLLevelsFolder, and leaves the selection
	/// as it is when the field is empty or no option matches.
	/// </summary>
	private void PreferDefaultLevelsXMLPath()
	{
		if ( !string.IsNullOrEmpty( defaultXMLLevelsFolder ) )
		{
			for ( int i = 0 ; i < levelXMLFolderDropdown.options.Count ; i++ )
			{
				if ( levelXMLFolderDropdown.options[ i ].text.Equals( defaultXMLLevelsFolder ) )
				{
					levelXMLFolderDropdown.value = i;
					return;
				}
			}
		}
	}

    /// <summary>
    /// Reads the folder from the dropdown's current selection, not from index, then lists that
    /// folder's files sorted by StageUtils.CompareStageFileNames and selects the first.
    /// </summary>
    private void OnLevelFoldersDropdownValueChange( int index )
	{
		string xmlFolder = GetValue( levelXMLFolderDropdown );

		var xmlFiles = new List<string>( m_xmlPaths[ xmlFolder ] );
		xmlFiles.Sort( StageUtils.CompareStageFileNames );
		levelXMLFileDropdown.options = xmlFiles.Map( name => new Dropdown.OptionData( name ) );
		levelXMLFileDropdown.value = 0;
	}

	/// <summary>
	/// Parses the chain id from the option at index, lists the order of every stage in that chain
	/// and selects the first.
	/// </summary>
	private void OnChainsDropdownValueChange( int index )
	{
		int chainId = int.Parse( metaChainDropdown.options[ index ].text );

		var stages = m_model.QueryAll<StageMetaMivatro>().FindAll( s => s.raceChainId == chainId );
		metaStageOrderDropdown.options = stages.Map( stage => new Dropdown.OptionData( stage.order.ToString() ) );
		metaStageOrderDropdown.value = 0;
	}

	/// <summary>
	/// Values are read back from the dropdown texts, so chain and stage-order options must stay
	/// numeric and car options must keep their id prefix.
	/// </summary>
	private void SaveSelectedValues()
	{
		int carId = CarIdFromOption( GetOption( carDropdown ) );
		int chainId = int.Parse( GetValue( metaChainDropdown ) );
		int stageOrder = int.Parse( GetValue( metaStageOrderDropdown ) );
		string folderName = GetValue( levelXMLFolderDropdown );
		string fileName = GetValue( levelXMLFileDropdown );

		GetSaveData().SetCustomStageData( carId, chainId , stageOrder , folderName , fileName );
	}

	/// <summary>
	/// Saving before going back keeps the choices even when the panel is cancelled.
	/// </summary>
	public void OnCancel()
	{
		SaveSelectedValues();
		Back();
	}

	public void OnStartRace()
	{
		SaveSelectedValues();
		StartCustomRaceCommand.Execute( GetSaveData() );
	}
}
