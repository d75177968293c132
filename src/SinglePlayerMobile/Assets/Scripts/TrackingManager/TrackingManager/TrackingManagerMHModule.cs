/*
 * Creates the game's tracking manager at app start from the tracking_manager_type property and
 * maps shop types to the category labels used when tracking shops. AtStartApp picks one of five
 * TrackingManager kinds by string and keeps it in a private field. GetShopTrackingData picks a
 * label by the configured project code and then by shop type. Any combination it does not list
 * throws a UnityException.
 */
using UnityEngine;
using Jalbelio.Framework.Modules;
using System;
using Jalbelio.VersusSolitaire;
using Jalbelio.Events;

/// <summary>
/// This module is the tracking management system for all our games.
/// The general tracker class is "TrackingManager" - which will get extended by individual game trackers in the long run.
/// </summary>
[System.Serializable]
public class TrackingManagerMHModule : MHModule {

  // Save the actual tracker
  private TrackingManager trackingManager;


  #region properties
  /// <summary>
  /// Defaults to "default"; the value must match a case in AtStartApp or start-up throws.
  /// </summary>
  public MHModuleProperty tracking_manager_type = new MHModuleProperty("tracking_manager_type", "default");
  #endregion

  public override void AtStartApp() {
    // Setup Trackers
    switch (tracking_manager_type.AsString) {
      case "default":
        trackingManager = new TrackingManager();
        break;
      case "versus":
        trackingManager = new TrackingManagerVersus();
        break;
      case "single_player":
        trackingManager = new Jalbelio.SinglePlayer.TrackingManagerSinglePlayer();
        break;
      case "tower":
        trackingManager = new Jalbelio.Tower.TrackingManagerTower();
        break;
      case "instant":
        trackingManager = new Jalbelio.InstantSolitaire.TrackingManagerInstant();
        break;
      default:
        throw new UnityException("Tracking Manager MHModule at start, unknown tracking manager type!");
    }

    // The chosen type is logged only in debug builds.
    if (Debug.isDebugBuild) {
      Debug.Log("Loaded TrackingManager of type " + trackingManager.GetType().ToString());
    }
  }

  /// <summary>
  /// Example: project TOW1 with the sale shop and isMissOut true gives "Sale missout", and with
  /// isMissOut false it gives "Sale main"; isMissOut is read only for upsell and sale.
  /// </summary>
  public string GetShopTrackingData(DRADAFEN.ShopType shopType, bool isMissOut) {
    string category = string.Empty;
    switch (ConfigManager.ConfigMain.projectCode) {
      case ProjectList.ProjectCode.TOW1:
        // Only TOW1 knows newGameShop; any type not listed throws, with the type name in the
        // message.
        switch (shopType) {
          case DRADAFEN.ShopType.defaultShop:
            category = "Default shop";
            break;
          case DRADAFEN.ShopType.zeroShop:
            category = "0 magic shop";
            break;
          case DRADAFEN.ShopType.welcomeShop:
            category = "Welcome shop";
            break;
          case DRADAFEN.ShopType.upsell:
          case DRADAFEN.ShopType.sale:
            if (isMissOut) category = "Sale missout";
            else category = "Sale main";
            break;
          case DRADAFEN.ShopType.narrowLoss:
            category = "Narrow loss shop";
            break;
          case DRADAFEN.ShopType.newGameShop:
            category = "New game shop";
            break;
          default:
            throw new UnityException("Implement the new shop type in GetShopCategory" + shopType.ToString());
        }
        break;
      case ProjectList.ProjectCode.VER1:
        // VER1 accepts only the default shop; every other type throws.
        switch (shopType) {
          case DRADAFEN.ShopType.defaultShop:
            category = "Coins default shop";
            break;
          default:
            throw new UnityException("Implement the new shop type in GetShopCategory");
        }
        break;
      case ProjectList.ProjectCode.CHA1:
      case ProjectList.ProjectCode.CAT1:
      case ProjectList.ProjectCode.DLS1:
        // These three project codes share one label table, and only this table maps
        // convertDuringRound.
        switch (shopType) {
          case DRADAFEN.ShopType.defaultShop:
            category = "Default diamonds shop";
            break;
          case DRADAFEN.ShopType.zeroShop:
            category = "0 diamonds shop";
            break;
          case DRADAFEN.ShopType.welcomeShop:
            category = "Welcome shop";
            break;
          case DRADAFEN.ShopType.upsell:
          case DRADAFEN.ShopType.sale:
            if (isMissOut) category = "Sale missout";
            else category = "Sale main";
            break;
          case DRADAFEN.ShopType.narrowLoss:
            category = "Narrow loss shop";
            break;
          case DRADAFEN.ShopType.convertDuringRound:
            category = "Convert diamonds during round";
            break;
          default:
            throw new UnityException("Implement the new shop type in GetShopCategory" + shopType.ToString());
        }
        break;
      // Any other project code throws before a label is returned.
      default:
        throw new UnityException("Implement the new CurrencyName in GetShopCategory");
    }
    return category;
  }
}
