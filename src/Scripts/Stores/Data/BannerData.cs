/*
 * Serializable record for one ad banner: a script-side id, per-platform unit ids, a placement and
 * a banner type.
 */
using System;

[Serializable]
public class BannerData
{
    public BannerManager.MyAdId id; // スクリプト上での管理用ID
    public string description;  // 用途メモ
    public string android_unit_id;  // AndroidのユニットID
    public string ios_unit_id;  // iOSのユニットID
    public BannerManager.MyAdPosition ad_position;  // 広告位置
    public BannerManager.MyAdType ad_type;  // 広告バナー種類
}
