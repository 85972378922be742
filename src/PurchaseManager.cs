using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PurchaseManager : MonoBehaviour
{
	// シングルトン
	private static PurchaseManager sInstance;
	private static GameObject sGameObject = null;
	public static PurchaseManager Instance { get { return sInstance; } }

	/// <summary>
	/// CreateInstance
	/// </summary>
	public static GameObject CreateInstance()
	{
		if( sGameObject == null)
		{
			sGameObject = new GameObject("PurchaseManager");
			sGameObject.AddComponent<PurchaseManager>();
			sInstance = sGameObject.GetComponent<PurchaseManager>();
			sInstance.transform.gameObject.name = "PurchaseManager";
		}
		return sGameObject;
	}


	// プロダクトのリスト
	private string[] preProductList ={ "numbat_g_0100",
									   "numbat_g_0330",
									   "numbat_g_0600",
									   "numbat_g_1300",
									   "numbat_g_2800",
									  };

	// 購入している商品のindex(no)
	private int purchaseNo;

	// 購入できたかどうか
	private bool purchaseOK;


	// 購入できるかどうか
	private bool canBilling;

	// 結果
	private enum BillingState
	{
		BUSY,
		DONE,
		ERROR,
		PEND,
	}
	private BillingState billingState = BillingState.DONE;

	// エラー内容保存用
	private string billingErrorString;


	/// <summary>
	///  PurchaseRequest専用
	/// </summary>

	// true:処理中 / false:終了
	private bool isPurchaseBusy;

	// エラー内容保存用
	private string purchaseErrorString;

	// true Purchase中断
	private bool isPruchasePend;

	/// <summary>
	///  プロパティ
	/// </summary>

	// 所有している商品
	private List<GooglePurchase> googlePurchase;

	public class Product
	{
		public string product_id = string.Empty;
		public int price; // for key cost
		public string title = string.Empty;
		public string description = string.Empty;
	}
	private List<GoogleSkuInfo> googleSkuInfo;

	// 購入データ
	private string purchaseData;
	private string signature;

	// 購入情報
	private GooglePurchase purchase;

	// 商品情報
	public bool PurchaseRequestIsBusy { get { return isPurchaseBusy; } }
	public string PurchaseErrorString { get { return purchaseErrorString; } set { purchaseErrorString = value; } }
	public List<Product> ProductList { get { return productList; } }
	private List<Product> productList = new List<Product>();

	/// <summary>
	/// 初期化
	/// </summary>
	private void initLocalField()
	{
		canBilling = false;
		billingState = BillingState.DONE;
		billingErrorString = string.Empty;
		googlePurchase = null;
		googleSkuInfo = null;
		purchaseData = string.Empty;
		signature = string.Empty;
		purchase = null;
	}

	/// <summary>
	/// GoogleIAB.init() success
	/// </summary>
	private void billingSupportedEvent()
	{
		billingState = BillingState.DONE;
		billingErrorString = string.Empty;

		canBilling = true;
	}
	
	/// <summary>
	/// GoogleIAB.init() fail
	/// </summary>
	private void billingNotSupportedEvent( string error )
	{
		billingState = BillingState.DONE;
		billingErrorString = string.Empty;

		canBilling = false;
	}
	
	/// <summary>
	/// GoogleIAB.queryInventory() success
	/// </summary>
	private void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		billingState = BillingState.DONE;
		billingErrorString = string.Empty;

		googleSkuInfo = skus;

		List<GooglePurchase> gp = new List<GooglePurchase>();

		foreach( GooglePurchase p in purchases)
		{
			if( p.purchaseState == 0 ) gp.Add( p );
		}

		googlePurchase = gp;
		productList.Clear();
		for( int i = 0; i < googleSkuInfo.Count; i++ )
		{
			Product p = new Product();
			p.product_id = googleSkuInfo[i].productId;
			p.price = PriceStringToInt(googleSkuInfo[i].price);
			p.title = googleSkuInfo[i].title;
			p.description = googleSkuInfo[i].description;

			productList.Add(p);
			D.DTLog("googleSkuInfo[" + i + "].productId:" + googleSkuInfo[i].productId );
			D.DTLog("googleSkuInfo[" + i + "].title:" + googleSkuInfo[i].title );
			D.DTLog("googleSkuInfo[" + i + "].price:" + googleSkuInfo[i].price );
		}

	}
	
	/// <summary>
	/// GoogleIAB.queryInventory() fail
	/// </summary>
	private void queryInventoryFailedEvent( string error )
	{
		billingState = BillingState.ERROR;
		billingErrorString = error;

		googlePurchase = null;
		googleSkuInfo = null;
	}
	
	/// <summary>
	/// GoogleIAB.purchaseProduct() pending verification
	/// </summary>
	private void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
	{
		// GPと照合するまで消費できない場合はこの処理に来る

		billingState = BillingState.DONE;
		billingErrorString = string.Empty;

		this.purchaseData = purchaseData;
		this.signature = signature;
	}
	
	/// <summary>
	/// GoogleIAB.purchaseProduct() success
	/// </summary>
	private void purchaseSucceededEvent( GooglePurchase purchase )
	{
		billingState = BillingState.DONE;
		billingErrorString = string.Empty;

		this.purchase = purchase;
	}
	
	/// <summary>
	/// GoogleIAB.purchaseProduct() fail
	/// </summary>
	private void purchaseFailedEvent( string error, int response )
	{
		billingState = BillingState.ERROR;
		billingErrorString = error;

		purchase = null;
	}

	/// <summary>
	/// GoogleIAB.consumeProduct() success
	/// </summary>
	private void consumePurchaseSucceededEvent( GooglePurchase purchase )
	{
		billingState = BillingState.DONE;
		billingErrorString = string.Empty;

		this.purchase = purchase;
	}
	
	/// <summary>
	/// GoogleIAB.consumeProduct() fail
	/// </summary>
	private void consumePurchaseFailedEvent( string error )
	{
		billingState = BillingState.ERROR;
		billingErrorString = error;

		purchase = null;
	}

	/// <summary>
	/// プロダクト消費
	/// </summary>
	private IEnumerator consumeProduct( GooglePurchase gp)
	{
		billingState = BillingState.BUSY;
		
		GoogleIAB.consumeProduct( gp.productId );
		
		while( billingState == BillingState.BUSY ) yield return null;

	}
	
	/// <summary>
	/// 課金初期化
	/// </summary>
	private void InitInAppBilling()
	{
		// フィールド初期化
		initLocalField();

		// イベント登録		// billing
		GoogleIABManager.billingSupportedEvent			+= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent		+= billingNotSupportedEvent;

		// queryInventory
		GoogleIABManager.queryInventorySucceededEvent	+= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent		+= queryInventoryFailedEvent;
		
		// purchaseProduct
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent	+= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent			+= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent			+= purchaseFailedEvent;
		
		// consumeProduct
		GoogleIABManager.consumePurchaseSucceededEvent	+= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent		+= consumePurchaseFailedEvent;

		D.DTLog("!!!!!!!!!!Const.AppLicenseKey:YOUR_GOOGLE_PLAY_LICENSE_KEY");
		// 購入機能の初期化
		GoogleIAB.init( "YOUR_GOOGLE_PLAY_LICENSE_KEY" );
		
		// 購入データの署名はプラグインで検証する
		GoogleIAB.setAutoVerifySignatures( true );
		
	}

	/// <summary>
	/// 課金アイテム終了
	/// </summary>
	private void TerminateInAppBilling()
	{
		// イベント解除		// billing
		GoogleIABManager.billingSupportedEvent			-= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent		-= billingNotSupportedEvent;
		
		// queryInventory
		GoogleIABManager.queryInventorySucceededEvent	-= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent		-= queryInventoryFailedEvent;
		
		// purchaseProduct
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent	-= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent			-= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent			-= purchaseFailedEvent;
		
		// consumeProduct
		GoogleIABManager.consumePurchaseSucceededEvent	-= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent		-= consumePurchaseFailedEvent;

	}

	/// <summary>
	/// 課金アイテムを購入する
	/// </summary>
	private IEnumerator purchaseProduct()
	{
		if( purchaseNo >= 0)
		{
			string id = productList[purchaseNo].product_id;
			billingState = BillingState.BUSY;

			//それを購入
			GoogleIAB.purchaseProduct( id );

			while( billingState == BillingState.BUSY ) yield return null;

			// エラーだったら終了
			if( billingState == BillingState.ERROR ) yield break;

			// 終わりではない。購入品を消費しないと再購入できない！
			yield return StartCoroutine( consumeProduct( purchase ));

			// 終わりだ
			if( billingState == BillingState.DONE ) purchaseOK = true;

		}
		yield return null;
	}

	/// 商品リストの取得
	/// ・フラグ操作だけする。結果は参照するため、コルーチンはオブジェクトが生きてたらやった方がいい
	/// ・自動化する必要は無い。呼んだらOKなはず
	/// ・結果は何らかの手法で持つ
	/// 
	public void PrePurchaseEvent()
	{
		// 購入処理を呼び出す
		StartCoroutine( prePurchaseProduct());

	}

	// 取得
	private IEnumerator prePurchaseProduct()
	{
		isPurchaseBusy = true;
		purchaseNo   = -1;
		purchaseOK   = false;
		purchaseErrorString = string.Empty;
		
		// 課金初期化が終わるのを待つ
		while( billingState == BillingState.BUSY) yield return null;
		
		// 課金が不可能だったら終了
		if ( !canBilling)
		{
			// ここではキャンセルとは関係なく ERROR
			purchaseErrorString = "PURCHASE_NG";
			isPurchaseBusy      = false;
			yield break;
		}

		// 商品読み込み
		// プロパティ取得
		billingState = BillingState.BUSY;
		for(int n=0; n<preProductList.Length; n++) 
		{
			D.DTLog("!!!!!!!!!!preProductList[" + n + "]:" + preProductList[n]);
		}
		GoogleIAB.queryInventory( preProductList );

		// 待つ
		while( billingState == BillingState.BUSY) yield return null;
		yield return null;

		isPurchaseBusy      = false;
	}

	// 購入
	public void PurchaseEvent(int no)
	{
		StartCoroutine( purchaseEvent( no ));
	}
	
	private IEnumerator purchaseEvent(int no)
	{
		// 購入処理中とする
		isPurchaseBusy      = true;
		purchaseOK   = false;
		purchaseErrorString = string.Empty;
		purchaseNo = no;
		
		// 課金可能であれば
		if( canBilling )
		{
			// 購入フラグ初期化
			purchaseOK = false;
			
			// 購入処理
			yield return StartCoroutine(purchaseProduct());
			
			// 結果OKなら　ノルマ対応
			if( purchaseOK)
			{
				PrefsMan.purchaseMoney = PriceStringToInt(googleSkuInfo[no].price);
			}
			// エラー内容がセットされていたら後はそれをそのまま出力
			else if( string.IsNullOrEmpty(purchaseErrorString))
			{
				// Pendがtrueなら専用のエラーメッセージ
				if( isPruchasePend)
				{
					purchaseErrorString = "PURCHASE_PEND";
					isPruchasePend = false;
				}
				// 購入キャンセルかもしれないメッセージ
				else
				{
					purchaseErrorString = "PURCHASE_CANCEL";
				}
			}
		}
		// 課金が不可能だったら「通信環境を確認して下さい」
		else
		{
			purchaseErrorString = "PURCHASE_NG";
		}

		// 購入処理終了
		isPurchaseBusy      = false;
	}

	/// <summary>
	/// Start
	/// </summary>
	void Start ()
	{
		#if UNITY_ANDROID
		InitInAppBilling();
		#endif // UNITY_ANDROID

	}

	/// <summary>
	/// OnDestroy
	/// </summary>
	void OnDestroy()
	{
		#if UNITY_ANDROID
		TerminateInAppBilling();
		#endif // UNITY_ANDROID
	}

	/// <summary>
	/// 文字列をInt型へ変換（失敗すると0）
	/// </summary>
	public static int PriceStringToInt( string priceString)
	{
		int outPrice = 0;

		// 変換文字列作成
		string str = priceString.Replace("￥",string.Empty);
		str = str.Replace("¥",string.Empty);
		str = str.Replace("JPY",string.Empty);

		// 変換
		try{
			outPrice = Int32.Parse( str, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowCurrencySymbol);
		}
		// 例外エラー
		catch (System.FormatException)
		{
			D.DTLog("Unable to convert :" + str);
		}
		catch (System.OverflowException) {
			D.DTLog("Out of range of the Int32 type :" + str);
		}

		return outPrice;
	}

}
