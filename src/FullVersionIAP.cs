using UnityEngine;
using System;
using System.Runtime;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;
using UnityEngine.SceneManagement;


/// <summary>
/// Singleton that survives scene loads and is also the Unity IAP listener, so store callbacks
/// always reach the first surviving instance.
/// </summary>
public sealed class FullVersionIAP : MonoBehaviour, IStoreListener
{

	private static readonly object locker = new object();

	private static FullVersionIAP instance;

	public static FullVersionIAP Instance
	{
		get
		{
			return instance;
		}
	}

	/// <summary>
	/// The first instance initializes before it publishes itself. A later duplicate from a reloaded
	/// scene restarts store setup on the survivor if the store never connected, then destroys
	/// itself.
	/// </summary>
	private void Awake()
	{
		if (instance == null)
		{
			this.Init();
			instance = this;
			DontDestroyOnLoad(instance.gameObject);
		}
		else if (this != instance)
		{
			if (instance.m_StoreController == null)
			{
				instance.Init();
			}
			Destroy(this.gameObject);
		}
	}

	private FullVersionIAP(){}
	
	// Unity IAP
	private IStoreController m_StoreController;          // The Unity Purchasing system.
	private IAppleExtensions m_AppleExtensions;
	private IExtensionProvider m_StoreExtensionProvider;

	[SerializeField] private bool m_IsGooglePlayStoreSelected;                     // Whether the Google Play store has been selected.

	public const string iosProductName = "BabyCodingFullUnlock";
	public const string androidProductName = "baby.coding.full.unlock";

	/// <summary>
	/// Null until Init assigns it, so purchase and price lookups need Init to have run first.
	/// </summary>
	public static string kProductFullGameIAP;

	/// <summary>
	/// Set only by BuyFullVersion. OnPurchaseFailed invokes it without a null check, so
	/// BuyFullVersion must come before any failure that reaches the callback.
	/// </summary>
	private FullVersionIAP.FailureCallBack fCallBack;
	public delegate void FailureCallBack();
	
	// Flags
	public bool initComplete = false;

	/// <summary>
	/// May run many times, from duplicate Awake calls and from the menu's 30-second retry. It only
	/// starts store setup while no controller exists.
	/// </summary>
	public void Init ()
	{
		kProductFullGameIAP = GetProductName();
		Debug.Log("STARTING FULLVERSIONIAP");
		DontDestroyOnLoad(this);
		if (m_StoreController == null)
		{
			this.InitializePurchasing();
		}
		else
		{
			initComplete = true;
		}

		// Ownership is read from the stored device hash, not from the store receipt, so it holds
		// offline. The hash includes the device id, so a saved value does not match on another
		// device.
		if (PlayerPrefs.GetString("IAP") == ComputeIAPHash())
		{
			Debug.Log("PURCHASED");
			AccountManager.Instance.SetInApp(true);
		} else {
			AccountManager.Instance.SetInApp(false);
		}
	}
	
	/// <summary>
	/// IsInitialized only sees fields set in OnInitialized, so calling this again while a setup is
	/// still pending starts another Initialize.
	/// </summary>
	public void InitializePurchasing()
	{
		if (IsInitialized())
		{
			return;
		}
		
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		
		// NonConsumable, so the store keeps ownership and it can be restored.
		builder.AddProduct(kProductFullGameIAP, ProductType.NonConsumable);
		
		UnityPurchasing.Initialize(this, builder);
	}

	private bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	

	/// <summary>
	/// The callback is stored before the purchase starts so the asynchronous failure path can reach
	/// it.
	/// </summary>
	public void BuyFullVersion (FailureCallBack failCallback) 
	{
		fCallBack = failCallback;
		BuyProductID(kProductFullGameIAP);
	}

	void BuyProductID(string productId)
	{
		// If Purchasing has been initialized ...
		if (IsInitialized())
		{
			// ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
			Product product = m_StoreController.products.WithID(productId);
			
			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
				m_StoreController.InitiatePurchase(product);
			}
			else // ... report the product look-up failure situation  
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
			
		}
		else // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initiailization.
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}

	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized())
		{
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}
		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// ... fetch the Apple store-specific subsystem, and call its RestoreTransactions method.
			Debug.Log("RestorePurchases started ...");
			
			// Begin the asynchronous process of restoring purchases.
			IAppleExtensions apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

			// The receipt is checked whatever the restore result is.
			apple.RestoreTransactions((bool result) => {
				if (m_StoreController.products.WithID(kProductFullGameIAP).hasReceipt)
				{
					UnlockFullVersion();
				}
			});
		}
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}

		if (m_StoreController.products.WithID(kProductFullGameIAP).hasReceipt)
		{
			Debug.Log("NO RECEIPT FOUND; REFUND WORKED??");
		}
	}

	/// <summary>
	/// The pref is flushed to disk before the scene reloads, so the unlock survives a restart.
	/// Reloading by build index rebuilds the current scene with the new InApp state.
	/// </summary>
	private void UnlockFullVersion ()
	{

		PlayerPrefs.SetString("IAP", ComputeIAPHash());
		PlayerPrefs.Save();
		AccountManager.Instance.SetInApp(m_StoreController.products.WithID(kProductFullGameIAP).hasReceipt);
		int currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;

		SceneManager.LoadScene(currentScene, LoadSceneMode.Single);
		
	}
	
	
	//  
	// --- IStoreListener
	//
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// Purchasing has succeeded initializing. Collect our Purchasing references.
		Debug.Log("OnInitialized: PASS");
		
		// Overall Purchasing system, configured with products for this application.
		m_StoreController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		m_StoreExtensionProvider = extensions;

		if (m_StoreController.products.WithID(kProductFullGameIAP).hasReceipt)
		{
			Debug.Log("Receipt Found");
		}

		// Marks that setup finished, not that it succeeded. OnInitializeFailed sets it too, and
		// IsConnected reports success.
		initComplete = true;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
		
		initComplete = true;
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		// The full version has been purchased by this user.
		Debug.Log("Purchase OK: " + args.purchasedProduct.definition.id);
		Debug.Log("Receipt: " + args.purchasedProduct.receipt);

		// Unlock the full version
		UnlockFullVersion();
		
		// Return a flag indicating whether this product has completely been received, or if the application needs 
		// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
		// saving purchased products to the cloud, and when that save is delayed. 
		Debug.Log(args.purchasedProduct.definition.id);
		// Complete tells Unity IAP the purchase is handled, so it is not delivered again at the
		// next launch.
		return PurchaseProcessingResult.Complete;
	}


	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user to guide their troubleshooting actions.
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

		// Only these reasons raise the callback. Any other reason, such as a user cancel, is only
		// logged.
		if (failureReason == PurchaseFailureReason.Unknown
			|| failureReason == PurchaseFailureReason.SignatureInvalid
			|| failureReason == PurchaseFailureReason.PurchasingUnavailable
			|| failureReason == PurchaseFailureReason.ProductUnavailable)
		{
			fCallBack.Invoke();
		}
	}

	void OnDeferred (Product item) 
	{
		Debug.Log("Purchase deferred: " + item.definition.id);
	}

	/// <summary>
	/// Result is Base64 of the MD5 of salt plus device id, followed by the raw device id bytes.
	/// Example: a 40-byte id gives 16 + 40 = 56 bytes, which is 76 Base64 characters.
	/// </summary>
	public static string ComputeIAPHash()
	{
		byte[] deviceIdBytes = System.Text.Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier);
		byte[] saltValueBytes = System.Text.Encoding.UTF8.GetBytes("IAPPurchased");


		Byte[] seedPassword = new byte[saltValueBytes.Length + deviceIdBytes.Length];

		for (int i = 0; i < saltValueBytes.Length; i++)
		{
			seedPassword[i] = saltValueBytes[i];
		}

		for (int i = 0; i < deviceIdBytes.Length; i++)
		{
			seedPassword[saltValueBytes.Length + i] = deviceIdBytes[i];
		}

		// MD5 always yields 16 bytes, and that fixed length is what separates the hash from the id
		// in the output.
		HashAlgorithm algo = new MD5CryptoServiceProvider();
		Byte[] hash = algo.ComputeHash(seedPassword);

		byte[] hashedDevice = new Byte[hash.Length + deviceIdBytes.Length];
		for (int i = 0; i < hash.Length; i++)
		{
			hashedDevice[i] = hash[i];
		}

		//Instead of a spacer, we assume that the sizes are known at both ends

		for (int i = 0; i < deviceIdBytes.Length; i++)
		{
			hashedDevice[hash.Length + i] = deviceIdBytes[i];
		}

		string encoded = System.Convert.ToBase64String(hashedDevice);
		return encoded;
	}



	public string GetLocalisedPrice()
	{
		// Needs an initialized store controller. m_StoreController is null before OnInitialized.
		return m_StoreController.products.WithStoreSpecificID(kProductFullGameIAP).metadata.localizedPriceString;
	}

	public string GetProductName()
	{
		return androidProductName;
	}

	/// <summary>
	/// True once OnInitialized has assigned the controller; a failed setup leaves it false.
	/// </summary>
	public bool IsConnected()
	{
		if (m_StoreController == null)
		{
			return false;
		}
		return true;
	}

	private void FailedInit() 
	{
		Debug.Log("Initial Init failed");
	}

}
