/*
 * Runs a vehicle selection screen. Arrow buttons cycle an index through the trucks array, show
 * only the chosen model, and fill four stat bars from parallel float arrays. When that model is
 * locked, the Play button is swapped for a buy dialogue. Lock state and cash are kept in
 * PlayerPrefs under "Player" or "Bike" plus a 1-based number, chosen by IsPlayerSelection.
 * Selecting saves the choice and loads the next scene in build order, while Home or Escape loads
 * the previous one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class truckSelection : MonoBehaviour {



    /// <summary>
    /// The speed, brake, acceleration, stability, cost and lockStatus arrays share the truck index,
    /// so each needs at least trucks.Length entries; stat values become Image fill amounts, where 0
    /// is empty and 1 is full.
    /// </summary>
    public GameObject[] trucks;
    public int selectedTruck;
    public UnityEngine.UI.Image speedBar;
    public UnityEngine.UI.Image brakeBar;
    public UnityEngine.UI.Image AccelerationBar;
    public UnityEngine.UI.Image stabilityBar;
    public float [] speed;
    public float [] brake;
    public float [] acceleration;
    public float [] stability;

    public GameObject Loading;

    //Buy
    public Text CashText;
    public GameObject BuyDialogue;
    public GameObject BuyButton;
    public GameObject PlayButton;
    public Text CostText;
    public int[] cost;
    public bool []lockStatus;

    private void OnEnable()
    {
       



    }

    private void OnDisable()
    {
        

    }

    public bool IsPlayerSelection;
   



    void Start () {

        Loading.SetActive(false);
        // Must run before showSelectedTruck, which reads lockStatus to choose between the buy
        // dialogue and the Play button.
        checkLockStatus();
        showSelectedTruck(selectedTruck);
        UpdateCashBar();
        SoundManager.PlaySound(SoundManager.NameOfSounds.MainMenu);

    }

   
    void Update () {

        if (ControlFreak2.CF2Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("Escape button pressed and game is quit ");
            Home();

        }

    }

    public void LeftButtonClicked()
    {
        SoundManager.PlaySound(SoundManager.NameOfSounds.Button);
        selectedTruck --;
        // Wraps around: with four trucks, stepping left from 0 lands on 3.
        if (selectedTruck < 0)
        {
            selectedTruck = trucks.Length - 1;
        }
        showSelectedTruck(selectedTruck);
    }

    public void SelectButtonClicked()
    {
        SoundManager.PlaySound(SoundManager.NameOfSounds.Button);
        Loading.SetActive(true);
        // Stored 1-based, so truck index 2 is saved as 3, matching the PlayerPrefs key numbering.
        if (IsPlayerSelection)
            GameConstant.currentPlayer  =  selectedTruck+1;
        else
            GameConstant.currentBike    =  selectedTruck+1;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex+1);
    }

    public void Home()
    {
        SoundManager.PlaySound(SoundManager.NameOfSounds.Button);
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex-1);
    }

    public void RightButtonClicked()
    {
        SoundManager.PlaySound(SoundManager.NameOfSounds.Button);
        selectedTruck++;
        // Wraps forward: with four trucks, 3 plus one becomes 4, which resets to 0.
        if(selectedTruck == trucks.Length)
        {
            selectedTruck = 0;
        }
        showSelectedTruck(selectedTruck);
    }

    private void showSelectedTruck(int index)
    {
        for(int i=0;i<trucks.Length;i++)
        {
            if(i==index)
            {
                trucks[i].SetActive(true);
                if (lockStatus[i])
                    showBuyDialogue();
                else hideBuyDialogue();
            }
            else
            {
                trucks[i].SetActive(false);
            }
        }
        SetStates(index);
    }

    public void SetStates(int i)
    {
        speedBar.fillAmount = speed[i];
        AccelerationBar.fillAmount = acceleration[i];
        brakeBar.fillAmount = brake[i];
        stabilityBar.fillAmount = stability[i];
    }

    private void checkLockStatus()
    {

        // The first model is always marked owned, so one choice is playable without buying.
        if (IsPlayerSelection) PlayerPrefs.SetInt("Player1", 1);
        else
        PlayerPrefs.SetInt("Bike1", 1);

        int status=0;

        string key = "Truck";

       
        

        for (int i=0;i<trucks.Length;i++)
        {

            if (IsPlayerSelection)
                key = "Player" + (i + 1);
            else
                key = "Bike" + (i + 1);

            status = PlayerPrefs.GetInt(key,0);


            // Any stored value other than 1, including the default 0 for a missing key, counts as
            // locked.
            if (status == 1)
            {
                lockStatus[i] = false;
            }
            else
            {
                lockStatus[i] = true;
            }
        }

    }

    public void BuyButtonClicked()
    {
        SoundManager.PlaySound(SoundManager.NameOfSounds.Button);
        int cash = PlayerPrefs.GetInt("Cash", 0);
        int costValue = cost[selectedTruck];
        
        // With too little cash nothing is saved and the dialogue stays open; with cash 500 and
        // cost 300, 200 remains and the model unlocks.
        if( cash >=costValue )
        {
         
            cash = cash - costValue;
            if (IsPlayerSelection)
                PlayerPrefs.SetInt("Player" + (selectedTruck + 1), 1);
            else
            PlayerPrefs.SetInt("Bike" + (selectedTruck + 1), 1);
            PlayerPrefs.SetInt("Cash", cash);
            UpdateCashBar();
            // Re-reads lockStatus so the array matches the newly saved key.
            checkLockStatus();
            hideBuyDialogue();
        }
    }

    private void UpdateCashBar()
    {
        CashText.text = PlayerPrefs.GetInt("Cash", 0)+"$";
    }

    private void showBuyDialogue()
    {
        // Reads selectedTruck rather than an index argument, so selectedTruck must already hold
        // the shown truck when this runs.
        CostText.text = cost[selectedTruck]+"$";
        BuyButton.SetActive(true);
        BuyDialogue.SetActive(true);
        PlayButton.SetActive(false);

    }
    private void hideBuyDialogue()
    {
        BuyButton.SetActive(false);
        BuyDialogue.SetActive(false);
        PlayButton.SetActive(true);
        
    }
    public void WatchVideoClicked()
    {
        SoundManager.PlaySound(SoundManager.NameOfSounds.Button);

    }

    
}
