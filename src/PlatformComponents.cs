/*
 * Turns the plugin's CatchedErrors callbacks into the game's purchase, restore and web-window
 * results. InicializePurchaseSystem stores the product and restore receivers in static fields,
 * which later purchase and restore callbacks read. A purchase that completes before those fields
 * are set reports its success to no product receiver. ToTransactionResult is the single mapping
 * that both purchases and restores use.
 */
using UnityEngine;

public class PluginConstants
{
    public enum StoreNames
    {
        GooglePlay,
        SamsungStore
    }

    public enum PurchaseTransactionResult
    {
        TransactionSuccess,
        TransactionFailed,
        TransactionPostponed
    }
}

public class PluginParameters
{
    public static PluginParameters pluginParameters = new PluginParameters();

    public PluginConstants.StoreNames usedStoreName = PluginConstants.StoreNames.GooglePlay;
}

// Purchases go to the store through PluginMessageReciever. A completed purchase reaches the product
// receiver given to InicializePurchaseSystem as well as the caller's receiver.
public class PurchaseManager
{
    public delegate void ProductPurchasedReceiver(string productId);
    public delegate void TransactionReceiver(PluginConstants.PurchaseTransactionResult result);

    private static ProductPurchasedReceiver productReceiver;
    /// <summary>
    /// The field is public so that IosPurchaseComponent can call it when a restore finishes.
    /// </summary>
    public static TransactionReceiver restoreReceiver;

    public static void InicializePurchaseSystem(string[] productIds, ProductPurchasedReceiver onProductPurchased, TransactionReceiver onItemsRestored)
    {
        // Calling this again replaces both receivers. Purchases already under way then report to
        // the new ones, because the callbacks read these fields only when they fire.
        productReceiver = onProductPurchased;
        restoreReceiver = onItemsRestored;
        PluginMessageReciever.InicializePurchases(productIds);
    }

    public static bool IsProductAlreadyPurchased(string productId)
    {
        return PluginMessageReciever.checkPurchasedItem(productId);
    }

    public static void StartPurchaseProduct(string productId, TransactionReceiver receiver, bool isConsumable)
    {
        PluginMessageReciever.purchaseItem(productId, string.Empty, delegate(SocialTypes.CatchedErrors error)
        {
            PluginConstants.PurchaseTransactionResult result = ToTransactionResult(error);
            // The product receiver hears only of successes, and it hears before the caller's
            // receiver, so whatever it unlocks is already in place when the caller sees
            // TransactionSuccess.
            if (result == PluginConstants.PurchaseTransactionResult.TransactionSuccess && productReceiver != null)
            {
                productReceiver(productId);
            }
            if (receiver != null)
            {
                receiver(result);
            }
        });
    }

    public static PluginConstants.PurchaseTransactionResult ToTransactionResult(SocialTypes.CatchedErrors error)
    {
        // None maps to Success and Cancel to Postponed, so a user's cancel is not reported as a
        // failure. Every other error, for example NetworkError, maps to Failed.
        if (error == SocialTypes.CatchedErrors.None)
        {
            return PluginConstants.PurchaseTransactionResult.TransactionSuccess;
        }
        if (error == SocialTypes.CatchedErrors.Cancel)
        {
            return PluginConstants.PurchaseTransactionResult.TransactionPostponed;
        }
        return PluginConstants.PurchaseTransactionResult.TransactionFailed;
    }
}

// A finished restore reaches the restore receiver given to InicializePurchaseSystem, then the caller's.
public class IosPurchaseComponent
{
    public static void StartRestoringPurchases(PurchaseManager.TransactionReceiver receiver)
    {
        PluginMessageReciever.restoreTransaction(string.Empty, delegate(SocialTypes.CatchedErrors error)
        {
            PluginConstants.PurchaseTransactionResult result = PurchaseManager.ToTransactionResult(error);
            // Unlike purchases, the shared restore receiver hears every result, failures included,
            // and it hears before the caller.
            if (PurchaseManager.restoreReceiver != null)
            {
                PurchaseManager.restoreReceiver(result);
            }
            if (receiver != null)
            {
                receiver(result);
            }
        });
    }
}

public class MoreGamesComponent
{
    public enum MoreGamesResult
    {
        MoreGamesClosed,
        MoreGamesOpeningFailed
    }

    public delegate void MoreGamesReceiver(MoreGamesResult result);

    public static void OpenMoreGamesWindow(string url, MoreGamesReceiver receiver)
    {
        PluginMessageReciever.openWebWindow(url, delegate(SocialTypes.CatchedErrors error)
        {
            // Only NetworkError counts as a failed opening; every other outcome, other errors
            // included, reads as closed. The receiver is called without a null check, so one has
            // to be given.
            receiver(error == SocialTypes.CatchedErrors.NetworkError ? MoreGamesResult.MoreGamesOpeningFailed : MoreGamesResult.MoreGamesClosed);
        });
    }
}

// Keeps the platform's push receiver; PluginMessageReciever.onReceivePushMessage hands each push to it.
public class PushComponent
{
    public delegate void PushReceiver(string message);

    public static PushReceiver pushReceiver;

    public static void SetPushReceiver(PushReceiver receiver)
    {
        pushReceiver = receiver;
    }
}

public class AndroidPushReceiver
{
    public static bool isPushReceived;

    /// <summary>
    /// This only raises isPushReceived. The message text is dropped, and nothing here clears the
    /// flag again.
    /// </summary>
    public static void onReceivePushMessage(string message)
    {
        isPushReceived = true;
    }
}
