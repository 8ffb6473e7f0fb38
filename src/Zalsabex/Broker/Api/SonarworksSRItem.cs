using Zalsabex.Broker.Remoting;
using System;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Remote-facing view of the Sonarworks correction settings. Each adjustable setting has a
    /// Supports flag, and the matching value and setter have meaning only while that flag is true.
    /// Setters report through cb_result, and the new value shows up after Changed fires.
    /// </summary>
    [ByRef]
    public interface SonarworksSRItem
    {
        // whether the sonarworks protocol client is still in a loading state
        bool IsLoading { get; }

        // whether the sonarworks protocol client failed to load
        bool LoadingFailed { get; }

        // retry loading the sonarworks protocol client
        void RetryLoad();

        // Sonarworks Mobile Spatial profiles
       
        // whether sonarworks supports profiles
        bool SupportsProfile { get; }
       
        // List of supported profiles
        DataList<SonarworksSRProfile> SupportedProfiles { get; }

        // current profile
        SonarworksSRProfile Profile { get; }

        // change currently active profile
        void SetProfile(SonarworksSRProfile value, ResultCallback cb_result);

        // Sonarworks Personalized correction [PC] 

        // whether sonarworks supports personalized correction properties
        bool SupportsEnablePersonalizedCorrection { get; }
       
        // whether personalized correction is enabled
        bool EnablePersonalizedCorrection { get; }
       
        // change whether personalized correction is enabled
        void SetEnablePersonalizedCorrection(bool value, ResultCallback cb_result);

        // whether sonarworks supports personalized correction amount and slider
        bool SupportsPersonalizedCorrectionAmount { get; }
      
        // minimum personalized correction amount
        double MinPersonalizedCorrectionAmount { get; }
      
        // maximum personalized correction amount
        double MaxPersonalizedCorrectionAmount { get; }
      
        // default personalized correction amount in DSP
        double DefaultPersonalizedCorrectionAmount { get; }
       
        // current personalized correction amount in DSP
        double PersonalizedCorrectionAmount { get; }
      
        // change personalized correction amount in DSP
        void SetPersonalizedCorrectionAmount(double value, ResultCallback cb_result);

        // whether sonarworks supports age
        bool SupportsAge { get; }
      
        // minimum age
        int MinAge { get; }
      
        // maximum age
        int MaxAge { get; }     

        // current age (which maps into a user curve in DSP). 
        int Age { get; }
      
        // change current age (which maps into a user curve in DSP)
        void SetAge (int value, ResultCallback cb_result);

        // whether sonarworks supports gender
        bool SupportsGender { get; }
     
        // returns "male" or "female"
        string Gender { get; }
      
        // set gender. "male" or "female"
        void SetGender(string value, ResultCallback cb_result);

        // Optional post-processing

        // whether sonarworks supports bass boost enable
        bool SupportsEnableBassBoost { get; }
      
        // whether bass boost is enabled
        bool EnableBassBoost { get; }
      
        // enable or disable bass boost
        void SetEnableBassBoost(bool value, ResultCallback cb_result);

        // whether sonarworks supports bass boost amount
        bool SupportsBassBoost { get; }
      
        // minimum bass boost level
        double MinBassBoost { get; }

        // maximum bass boost level
        double MaxBassBoost { get; }
       
        // default bass boost level
        double DefaultBassBoost { get; }
      
        // current bass boost level
        double BassBoost { get; }
      
        // Change bass boost level
        void SetBassBoost(double value, ResultCallback cb_result);

        // whether sonarworks supports tilt enable
        bool SupportsEnableTilt { get; }

        // whether tilt is enabled
        bool EnableTilt { get; }
       
        // enable or disable tilt
        void SetEnableTilt(bool value, ResultCallback cb_result);

        // whether sonarworks supports tilt amount
        bool SupportsTilt { get; }
        
        // minimum tilt amount
        double MinTilt { get; }
        
        // maximum tilt amount
        double MaxTilt { get; }
       
        // default tilt amount
        double DefaultTilt { get; }
      
        // current tilt amount 
        double Tilt { get; }
       
        // Change tilt amount
        void SetTilt(double value, ResultCallback cb_result);

        // L Curve
        DataList<float> LeftResponseCurve { get; }

        // R Curve
        DataList<float> RightResponseCurve { get; }

        // Left target curve
        DataList<float> LeftTargetCurve { get; }

        // Right target curve
        DataList<float> RightTargetCurve { get; }

        // Bass boost curve
        DataList<float> BassBoostCurve { get; }

        // Tilt curve
        DataList<float> TiltCurve { get; }
       
        // Male Under 30 correction curve
        DataList<float> MaleUnder30Curve { get; }
      
        // Male Under 40 correction curve
        DataList<float> MaleUnder40Curve { get; }

        // Male Under 50 correction curve
        DataList<float> MaleUnder50Curve { get; }
       
        // Male Over 50 correction curve
        DataList<float> MaleOver50Curve { get; }

        // FemaleUnder 30 correction curve
        DataList<float> FemaleUnder30Curve { get; }
       
        // FemaleUnder 40 correction curve
        DataList<float> FemaleUnder40Curve { get; }

        // FemaleUnder 50 correction curve
        DataList<float> FemaleUnder50Curve { get; }
       
        // FemaleOver 50 correction curve
        DataList<float> FemaleOver50Curve { get; }

        /// <summary>
        /// Raised once for any change to loading state, profile, correction or curve data.
        /// Listeners should re-read every property they depend on.
        /// </summary>
        event Action<SonarworksSRItem> Changed;
    }
    /// <summary>
    /// A selectable Sonarworks profile. Pass one taken from SupportedProfiles to SetProfile.
    /// </summary>
    [ByRef]
    public interface SonarworksSRProfile
    {
        // user visible name of the profile
        string Name { get; }
    }
}
