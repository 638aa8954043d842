/*
 * Simulates one chilled or hot water loop as a pressure–flow network, carrying seven primary pumps
 * with their heat-source branches, two bypass valves, three secondary pumps and one lumped
 * secondary resistance that stands for every floor's coil valves and riser pipes.
 * TransferVariables must run before Update in each step, because it copies operating flags from
 * the building and forms flow-weighted mean temperatures from the flows the previous solve left
 * behind. Update then meters heat, starts the right primary pumps, relaxes both header
 * temperatures, moves valve lifts and pump speeds toward their targets, and solves the network.
 * The floor and coil flows come from walking the solved main flow out along the risers.
 */
namespace Shizuku.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Popolo.HVAC.Circuit;

    [Serializable]
    public class WaterFlowNetwork
    {
        #region 定数
        /// <summary>
        /// Multiplied by 1e6 and a flow in m3/s, this gives the stream's heat capacity rate in W/K.
        /// </summary>
        private const double WATER_SPECIFIC_HEAT = 4.186;        // 水の比熱
        
        /// <summary>
        /// Shared by every coil valve and both bypass valves built here.
        /// </summary>
        private const double RANGE_ABILITY = 30;                // 組込弁のレンジアビリティ
        private const double LINEAR_WEIGHT = 0.5;               // 組込弁の直線性
        /// <summary>
        /// The whole span from a pump's minimum ratio up to 1 takes this long. With the 0.5 minimum
        /// and a 60 s step, a pump moves by at most 0.1 per step.
        /// </summary>
        private const double RR_CHANGE_LIMIT = 300;             // ポンプ回転率変化限界[s]。全変化をここの秒数で行う
        /// <summary>
        /// A coil valve takes this long to travel from 0 to 1, so a 60 s step moves the actual lift
        /// by at most 0.5.
        /// </summary>
        private const double VLV_CHANGE_LIMIT = 120;            // 弁開度変化限界 [s]

        /// <summary>
        /// When no water flows, the heat capacity term is zero and the header target in Update
        /// becomes the outdoor temperature.
        /// </summary>
        private const double HEATLOSS_C = 10;                   // 主管の熱損失係数 (W/K)

        /// <summary>
        /// Set as the minimum on every pump in initPump, and also the lowest target that
        /// SetPumpRotationRatio accepts.
        /// </summary>
        public const double PUMP_MIN_ROTATION_RATIO = 0.5;      // ポンプ下限回転数

        /// <summary>
        /// Divides a conductance in W/K to give the decay rate in 1/s that Update uses.
        /// </summary>
        private const double HEAD_CAPACITY_C = 2.43e6;          // 冷水主管の熱容量
        private const double HEAD_CAPACITY_H = 2.044e6;         // 温水主管の熱容量
        #endregion

        #region Fields

        /// <summary>
        /// Written only by TransferVariables and read by Update. They are true only while the unit
        /// runs in this network's mode, cooling or heating.
        /// </summary>
        private bool isOpAHS, isOpARS, isOpWSS;
        private bool isHeatStorageMode;
        private int ahpOperatingNumber;
        private CircuitNetwork cNet;
        private CircuitNode sHead1, sHead2, rHead;
        /// <summary>
        /// Jagged by floor: floor 0 holds seven coils and floors 1 to 6 hold six. Index [i][j]
        /// matches vlvLifts, coilRs and flows.
        /// </summary>
        private Regulator[][] regs = new Regulator[7][]; // 各コイルもしくは各支管の抵抗を決める弁
        /// <summary>
        /// Connected from supply header 1 to the return header, so a positive flow means supply
        /// water returns without passing the coils.
        /// </summary>
        private Regulator SRBypass = new Regulator(0.0158, 150, RANGE_ABILITY, LINEAR_WEIGHT);
        private Regulator SSBypass = new Regulator(0.0129, 250, RANGE_ABILITY, LINEAR_WEIGHT);
        private double[][] vlvLifts = new double[7][];
        /// <summary>
        /// Each value is 137 over the square of that coil's design flow, so the coil alone drops
        /// 137 at design flow under the square law.
        /// </summary>
        private double[][] coilRs = new double[7][]; // 各コイルに常時かかる抵抗
        /// <summary>
        /// Riser segment per floor. Each value is counted twice in the secondary resistance, once
        /// for the supply pipe and once for the return pipe.
        /// </summary>
        private double[] pipeRs = new double[7]; // 各配管の抵抗
        /// <summary>
        /// Written only by Update, from the solved pressures or as zeros when every pump is
        /// stopped. TransferVariables reads it one step later.
        /// </summary>
        private double[][] flows = new double[7][];
        private CircuitNode[] hsNodes = new CircuitNode[7];
        private SimpleCircuitBranch[] hsBranches = new SimpleCircuitBranch[7]; // 熱源系の枝分かれ先について（[0]吸収冷温水機、[1]蓄熱槽熱交換器、[2-6]各AHPモジュール）
        private Dictionary<Pump, CentrifugalPump> pumps = new Dictionary<Pump, CentrifugalPump>(); // ポンプネットワーク
        private SimpleCircuitBranch sResist = new SimpleCircuitBranch(0.0263, 150); //　二次側全体の抵抗
        private Dictionary<Pump, double> rotationRatios = new Dictionary<Pump, double>();
        /// <summary>
        /// Fixed at construction. It selects the resistance and pump sizes and decides which
        /// building units count as operating for this network.
        /// </summary>
        private readonly bool isChilledWaterNetwork;
        /// <summary>
        /// Flow-weighted means and totals. TransferVariables computes them and Update may mix
        /// bypass flow into them before it advances the header temperatures.
        /// </summary>
        private double hsAveTmp;
        private double ahuAveTmp;
        private double hsTtlFlow;
        private double ahuTtlFlow;
        private double oaTmp;
        private Sensor rhThermo;    // 還り管の温度計
        private Sensor shThermo;    // 送り管の温度計
        private Calorimeter splyCMeter; // 送り管の熱量計

        #endregion

        #region Properties

        /// <summary>
        /// Seconds per Update call. It scales the heat metering, the header relaxation and the rate
        /// limits on valves and pumps.
        /// </summary>
        public double TimeStep { get; private set; }

        public ImmutableSensor ReturnHeaderThermoMeter { get { return this.rhThermo; } }

        public ImmutableSensor SupplyHeaderThermoMeter { get { return this.shThermo; } }

        public ImmutableCalorimeter Calorimeter_Second { get { return this.splyCMeter; } }

        public ImmutableAccumulator SecondaryPumpElectricMeter { get { return this.secElecMeter; } }

        public ImmutableAccumulator PrimaryPumpElectricMeter_AR { get { return this.prmElecMeter_AR; } }

        public ImmutableAccumulator PrimaryPumpElectricMeter_AHP { get { return this.prmElecMeter_AHP; } }

        public ImmutableAccumulator PrimaryPumpElectricMeter_HEX { get { return this.prmElecMeter_HEX; } }

        /// <summary>
        /// Taken from the last successful solve. A negative value means flow from the return header
        /// into supply header 1.
        /// </summary>
        public double SupplyReturnHeaderBypassFlowRate { get { return this.SRBypass.VolumetricFlowRate; } }

        public double SupplyHeaderBypassFlowRate { get { return this.SSBypass.VolumetricFlowRate; } }

        public double TotalSupplyWaterFlowRate { get { return this.sResist.VolumetricFlowRate; } }

        /// <summary>
        /// Unlike the coil valves, the bypass lift is applied at once without a rate limit.
        /// </summary>
        public double SupplyReturnHeaderBypassLift
        {
            get
            {
                return this.SRBypass.Lift;
            }
            set
            {
                this.SRBypass.Lift = value;
            }

        }

        public double SupplyHeaderBypassLift
        {
            get
            {

                return this.SSBypass.Lift;
            }
            set
            {
                this.SSBypass.Lift = value;
            }

        }

        // 送り主管内の水温
        public double SupplyHeaderTemperature { get; private set; } = 25;

        // 還り主管内の水温
        public double ReturnHeaderTemperature { get; private set; } = 25;

        // 還り水温
        public double ReturnTemperature { get; private set; } = 25;

        // 計量系
        private Accumulator secElecMeter = new Accumulator(3600, 1, 1);                 // 電力量 // 二次系
        private Accumulator prmElecMeter_AR = new Accumulator(3600, 1, 1);              // 電力量 // 一次系　吸収冷温水機系
        private Accumulator prmElecMeter_AHP = new Accumulator(3600, 1, 1);             // 電力量 // 一次系　空冷モジュール系
        private Accumulator prmElecMeter_HEX = new Accumulator(3600, 1, 1);             // 電力量 // 一次系　熱交換器系
        /// <summary>
        /// initPump gives each of the ten members its own pump instance, and the loops over
        /// Enum.GetValues rely on that.
        /// </summary>
        public enum Pump : int {
            AbsorptionChiller, AirSourceHeatPump_1, AirSourceHeatPump_2, AirSourceHeatPump_3, AirSourceHeatPump_4, AirSourceHeatPump_5, HeatExchanger,
            Second_1, Second_2, Second_3,
        }


        #endregion

        #region コンストラクタ

        /// <summary>
        /// initPump must run before initNetwork, because initNetwork connects the pump instances it
        /// looks up in the dictionary.
        /// </summary>
        public WaterFlowNetwork(double timeStep, bool isChilledWaterNetwork)
        {
            this.TimeStep = timeStep;
            this.isChilledWaterNetwork = isChilledWaterNetwork;

            // Floor 0 gets seven slots and the other floors six, matching the sizes that
            // initResistances fills.
            this.flows[0] = new double[7];
            this.vlvLifts[0] = new double[7];
            this.coilRs[0] = new double[7];
            this.regs[0] = new Regulator[7];
            for (int i = 1; i < 7; i++)
            {
                this.flows[i] = new double[6];
                this.vlvLifts[i] = new double[6];
                this.coilRs[i] = new double[6];
                this.regs[i] = new Regulator[6];
            }

            this.initResistances();
            this.initPump();
            this.initNetwork();

            this.splyCMeter = new Calorimeter(50, 1, 0, 4.19);
            this.rhThermo = new Sensor(50, 1, 20);
            this.shThermo = new Sensor(50, 1, 20);

            // The network starts with every pump stopped, and pumps run only after Update or
            // MovePump starts them.
            this.ShutOffPump();
        }

        #endregion

        #region パブリック関数

        /// <summary>
        /// Primary temperatures are weighted by the hsBranches flows from the previous solve, so on
        /// the first step every weight is zero.
        /// </summary>
        public void TransferVariables(Building building)
        {

            DirectFiredAbsorptionChillerSystem arSys = building.HeatSourceSystem.AbsorptionChillerSystem;
            WaterHeatStorageSystem wssSys = building.HeatSourceSystem.HeatStorageSystem;
            AirHeatSourceModularChillersSystem ahsSys = building.HeatSourceSystem.ModuleHeatPumpSystem;

            // Storage mode counts only when the storage system's cooling flag matches this
            // network's type.
            this.isHeatStorageMode = building.HeatSourceSystem.IsHeatStorageMode && wssSys.IsCoolingMode == this.isChilledWaterNetwork;
            this.ahpOperatingNumber = ahsSys.OperatingNumber;

            this.isOpAHS = ahsSys.IsOperating && ahsSys.IsCoolingMode == this.isChilledWaterNetwork;
            this.isOpARS = arSys.IsOperating && arSys.IsCoolingMode == this.isChilledWaterNetwork;
            this.isOpWSS = wssSys.IsOperating && wssSys.IsCoolingMode == this.isChilledWaterNetwork;
            this.oaTmp = building.OutdoorTemperature;


            // - 一次系の平均温度の計算
            this.hsAveTmp = this.hsTtlFlow = 0;
            // Each heat source adds outlet temperature times branch flow. Dividing by the total
            // flow at the end gives the mixed supply temperature.
            if (arSys.IsOperating && arSys.IsCoolingMode == this.isChilledWaterNetwork)
            {
                this.hsAveTmp += arSys.SupplyWaterOutletTemperature * this.hsBranches[0].VolumetricFlowRate;
                this.hsTtlFlow += this.hsBranches[0].VolumetricFlowRate;
            }
            if (wssSys.IsOperating && wssSys.IsCoolingMode == this.isChilledWaterNetwork)
            {
                this.hsAveTmp += building.HeatSourceSystem.HeatStorageSystem.SupplyHEX.SupplyTemperature * this.hsBranches[1].VolumetricFlowRate;
                this.hsTtlFlow += this.hsBranches[1].VolumetricFlowRate;
            }
            if (ahsSys.IsOperating && ahsSys.IsCoolingMode == this.isChilledWaterNetwork)
            {
                double flw = 0;
                // The five module branches, indices 2 to 6, share the single outlet temperature of
                // the module system.
                for (int i = 0; i < 5; ++i)
                    flw += this.hsBranches[2 + i].VolumetricFlowRate;

                this.hsAveTmp += ahsSys.OutletWaterTemperature * flw;
                this.hsTtlFlow += flw;
            }
            // With no primary flow, hsAveTmp stays zero. Update then multiplies it by a zero heat
            // capacity, so the value has no effect.
            if (this.hsTtlFlow != 0) this.hsAveTmp /= this.hsTtlFlow;


            // - 二次系の平均温度
            this.ahuAveTmp = this.ahuTtlFlow = 0;
            // Indexed by floor and coil. Coil index j is the same position used in flows[i][j].
            ImmutableAirHandlingUnit[][] ahus = building.AirConditioningSystem.AHUs;
            for (int i = 0; i < ahus.Length; i++)
            {
                for (int j = 0; j < ahus[i].Length; j++)
                {
                    if (this.isChilledWaterNetwork) this.ahuAveTmp += this.flows[i][j] * ahus[i][j].CoolingCoil.OutletWaterTemperature;
                    else this.ahuAveTmp += this.flows[i][j] * ahus[i][j].HeatingCoil.OutletWaterTemperature;
                    this.ahuTtlFlow += this.flows[i][j];
                }
            }
            // Each floor's two fan coil units fill the last two coil slots of that floor.
            ImmutableFanCoilUnit[][] fcus = building.AirConditioningSystem.FCUs;
            for (int i = 0; i < fcus.Length; i++)
            {
                // FCUコイルの位置を調べる
                int number = 4;
                // Floor 0 has seven slots, so its fan coil units sit at 5 and 6. Every other floor
                // has six slots, giving 4 and 5.
                if (i == 0) number = 5;

                // A fan coil unit counts only when its mode matches this network, which keeps
                // heating coils out of the chilled water mean.
                if (this.isChilledWaterNetwork && fcus[i][0].Mode == FanCoilUnit.OperatingMode.Cooling || !this.isChilledWaterNetwork && fcus[i][0].Mode == FanCoilUnit.OperatingMode.Heating)
                {
                    this.ahuAveTmp += this.flows[i][number] * fcus[i][0].Coil.OutletWaterTemperature;
                    this.ahuTtlFlow += this.flows[i][number];
                }
                if (this.isChilledWaterNetwork && fcus[i][1].Mode == FanCoilUnit.OperatingMode.Cooling || !this.isChilledWaterNetwork && fcus[i][1].Mode == FanCoilUnit.OperatingMode.Heating)
                {
                    this.ahuAveTmp += this.flows[i][number + 1] * fcus[i][1].Coil.OutletWaterTemperature;
                    this.ahuTtlFlow += this.flows[i][number + 1];
                }
            }
            // With no coil flow, the return mean falls back to the current return header
            // temperature, so Update adds no step change.
            if (0 < this.ahuTtlFlow)
                this.ahuAveTmp /= this.ahuTtlFlow;
            else this.ahuAveTmp = this.ReturnHeaderTemperature;

        }

        /// <summary>
        /// Call TransferVariables first. Both the metering and the header temperature steps use the
        /// means and totals it leaves in the fields.
        /// </summary>
        public void Update()
        {
            #region 熱量計などの更新

            // Flow is turned from m3/s into L/min (times 60000). The coil-return mean is normally
            // warmer in chilled water and the supply header in hot water, so each branch passes
            // the warmer value first.
            if (this.isChilledWaterNetwork)
                this.splyCMeter.Update(this.TimeStep, this.ahuTtlFlow * 60000, this.ahuAveTmp, this.SupplyHeaderTemperature);
            else this.splyCMeter.Update(this.TimeStep, this.ahuTtlFlow * 60000, this.SupplyHeaderTemperature, this.ahuAveTmp);

            #endregion

            #region ポンプ関連の更新

            // Every primary pump is reset and only those for units running in this mode restart.
            // The secondary pumps are left as they are.
            this.ShutOffPump(Pump.AirSourceHeatPump_1);
            this.ShutOffPump(Pump.AirSourceHeatPump_2);
            this.ShutOffPump(Pump.AirSourceHeatPump_3);
            this.ShutOffPump(Pump.AirSourceHeatPump_4);
            this.ShutOffPump(Pump.AirSourceHeatPump_5);
            this.ShutOffPump(Pump.AbsorptionChiller);
            this.ShutOffPump(Pump.HeatExchanger);
            //
            // - ポンプの配置について
            //      0.吸収冷温水機、1.蓄熱系、2.-6.AHPモジュール
            //
            // 運転中の熱源系のポンプを起動
            if (this.isOpAHS)
            {
                // Modules start from pump 1 upward. For example, an operating number of 3 starts
                // pumps 1, 2 and 3.
                if (5 <= this.ahpOperatingNumber)
                    this.MovePump(Pump.AirSourceHeatPump_5);
                if (4 <= this.ahpOperatingNumber)
                    this.MovePump(Pump.AirSourceHeatPump_4);
                if (3 <= this.ahpOperatingNumber)
                    this.MovePump(Pump.AirSourceHeatPump_3);
                if (2 <= this.ahpOperatingNumber)
                    this.MovePump(Pump.AirSourceHeatPump_2);
                if (1 <= this.ahpOperatingNumber)
                    this.MovePump(Pump.AirSourceHeatPump_1);
            }
            if (this.isOpARS) this.MovePump(Pump.AbsorptionChiller);
            if (this.isOpWSS) this.MovePump(Pump.HeatExchanger);
            #endregion

            #region バイパスが流れている場合の補正（混合配管の調整）
            // The bypass flow comes from the previous solve, since this step's solve runs later in
            // the method.
            var bypassFlw = Math.Abs(this.SRBypass.VolumetricFlowRate);
            if (bypassFlw != 0)
            {
                // Positive flow carries supply header water into the return header. Example: coils
                // return 0.01 m3/s at 12 °C and the bypass adds 0.005 m3/s at 7 °C, so the return
                // mean is (0.12+0.035)/0.015 ≈ 10.33 °C.
                if (0 < this.SRBypass.VolumetricFlowRate)
                {
                    this.ahuAveTmp = (this.ahuAveTmp * this.ahuTtlFlow + this.SupplyHeaderTemperature * bypassFlw) / (this.ahuTtlFlow + bypassFlw);
                    this.ahuTtlFlow += bypassFlw;
                }
                else
                {
                    // Negative flow carries return header water into supply header 1, where it
                    // mixes with the primary supply.
                    this.hsAveTmp = (this.hsAveTmp * this.hsTtlFlow + this.ReturnHeaderTemperature * bypassFlw) / (this.hsTtlFlow + bypassFlw);
                    this.hsTtlFlow += bypassFlw;
                }
            }
            #endregion

            #region 主管の平均温度の計算
            // 送り
            var capcity = WATER_SPECIFIC_HEAT * 1e6 * this.hsTtlFlow;
            // The stream and the header's loss to outdoors are mixed into the steady temperature
            // the header moves toward. At zero flow this reduces to oaTmp.
            var enthalpy = (capcity * this.hsAveTmp + HEATLOSS_C * this.oaTmp) / (capcity + HEATLOSS_C);
            double decayRate;
            // decayRate is an inverse time constant (1/s): total conductance divided by the header
            // heat capacity.
            if (this.isChilledWaterNetwork) decayRate = (capcity + HEATLOSS_C) / HEAD_CAPACITY_C;
            else decayRate = (capcity + HEATLOSS_C) / HEAD_CAPACITY_H;
            // The sensor is updated before the property changes, so it receives the header
            // temperature from the start of the step.
            this.shThermo.Update(this.TimeStep, enthalpy, decayRate, this.SupplyHeaderTemperature);
            // Exponential relaxation toward the mixed target. With 0.01 m3/s, capcity is 41,860
            // W/K and decayRate is about 0.0172 1/s for chilled water. That gives a time constant
            // near 58 s, so a 60 s step keeps about 36% (exp(-1.03)) of the old difference.
            this.SupplyHeaderTemperature = enthalpy + (this.SupplyHeaderTemperature - enthalpy) * Math.Exp(-decayRate * this.TimeStep);

            // 還り
            capcity = WATER_SPECIFIC_HEAT * 1e6 * this.ahuTtlFlow;
            // Same steps as the supply header, fed by the coil returns plus any bypass inflow.
            enthalpy = (capcity * this.ahuAveTmp + HEATLOSS_C * this.oaTmp) / (capcity + HEATLOSS_C);
            if (this.isChilledWaterNetwork) decayRate = (capcity + HEATLOSS_C) / HEAD_CAPACITY_C;
            else decayRate = (capcity + HEATLOSS_C) / HEAD_CAPACITY_H;
            this.rhThermo.Update(this.TimeStep, enthalpy, decayRate, this.ReturnHeaderTemperature);
            this.ReturnHeaderTemperature = enthalpy + (this.ReturnHeaderTemperature - enthalpy) * Math.Exp(-decayRate * this.TimeStep);
            #endregion

            #region 弁のリフトとポンプの回転数を更新
            // Valves and pump speeds move before the solve, so the network sees this step's
            // positions.
            this.updateLifts(this.TimeStep);
            this.updateRotaionRatio(this.TimeStep);
            #endregion

            #region ポンプが全て停止している場合

            // The secondary pumps count here too. Stopping every pump in both groups takes the
            // shut-off branch.
            bool isAllPumpShutOff = true;
            foreach (Pump value in Enum.GetValues(typeof(Pump)))
            {
                if (!this.pumps[value].IsShutOff)
                {
                    isAllPumpShutOff = false;
                    break;
                }
            }

            #endregion

            if (isAllPumpShutOff)
            {
                // Flows drop to zero without a solve, so the next TransferVariables gives zero
                // weight to every coil.
                this.cNet.ShutOff();
                for (int i = 0; i < this.flows.Length; i++)
                {
                    for (int j = 0; j < this.flows[i].Length; j++)
                    {
                        this.flows[i][j] = 0;
                    }
                }

                // In storage mode the module pumps can still run at design flow even though the
                // network is stopped.
                if (this.isHeatStorageMode)
                    this.moveHeatStoragePumps();

                this.updatePumpElectricityMeter();
            }

            else
            {
                #region 二次系全体の合成抵抗の計算
                // Floors are combined under the square law dp = R·q², where parallel branches add
                // 1/sqrt(R). Example: two branches of R = 4 give ret = 1, and a downstream total
                // of 1 in parallel gives 1/(1+1)² = 0.25.
                double resist = 0;
                for (int i = 0; i < 7; i++)
                {
                    double ret = 0;
                    for (int j = 0; j < this.coilRs[i].Length; j++)
                        ret += 1 / Math.Sqrt(this.regs[i][j].GetResistance() + this.coilRs[i][j]);

                    // Floor 0 is the far end. Each later floor sits in parallel with everything
                    // beyond it, and then its own riser segment is added in series.
                    if (i != 0)
                        resist = 1 / Math.Pow((1 / Math.Sqrt(resist) + ret), 2);
                    else resist = 1 / Math.Pow(ret, 2);
                    // Counted twice, once for the supply riser and once for the return riser of
                    // that segment.
                    resist += this.pipeRs[i] * 2;
                }

                // If no branch passes any water, the sum of conductances is zero and 1/0 gives
                // infinity. A finite value, ten times the supply-header bypass resistance, is put
                // in its place.
                if (double.IsInfinity(resist))
                    this.sResist.Resistance = this.SSBypass.GetResistance() * 10;
                else this.sResist.Resistance = resist;
                #endregion

                #region ネットワーク内部の解を求められなかった場合
                // On failure the method returns early and skips the floor flows, storage pumps and
                // electricity metering for this step. flows keep their previous values.
                if (!this.cNet.Solve(0.5))
                {
                    return;
                }
                #endregion

                #region エラーが出なかった場合、
                // ネットワークから取り出した流量をもとに、各接続先の流量計算

                double mainFlow = this.sResist.VolumetricFlowRate; // 主管流量
                // Supply header 2 and the return header bound the lumped secondary resistance, so
                // their pressures are the inlet and outlet of the risers.
                double lp = this.sHead2.Pressure;                  // 送り主管の圧力
                double rp = this.rHead.Pressure;                   // 還り主管の圧力

                for (int i = 0; i < 7; i++)
                {
                    // Floor 6 sits next to the headers (its pipe carries the 30 factor) and floor
                    // 0 is at the far end, so the walk goes outward.
                    int number = 6 - i;
                    // Each segment drops pressure by R·q² on the supply side and on the return
                    // side, using the flow that is still left in the main.
                    double pressDrop = this.pipeRs[number] * mainFlow * mainFlow;
                    lp -= pressDrop;
                    rp += pressDrop;

                    // This is the pressure difference available across every coil branch on this
                    // floor.
                    pressDrop = lp - rp;
                    for (int j = 0; j < this.coilRs[number].Length; j++)
                    {
                        // A difference at or below 1e-6 gives zero flow, which keeps Math.Sqrt
                        // away from negative or near-zero values.
                        if (pressDrop <= 1e-6)
                        {
                            this.flows[number][j] = 0;
                        }
                        else
                            this.flows[number][j] = Math.Sqrt(pressDrop / (this.coilRs[number][j] + this.regs[number][j].GetResistance()));
                        // Water drawn by each coil comes off the main, so the next segment outward
                        // carries only the remainder.
                        mainFlow -= this.flows[number][j];
                    }
                }

                // 蓄熱モード時の熱源系統ポンプの運転
                if (this.isHeatStorageMode)
                    this.moveHeatStoragePumps();

                // 計量
                this.updatePumpElectricityMeter();
                #endregion
            }
        }

        /// <summary>
        /// 蓄熱モードの場合に、ポンプを動かす
        /// </summary>
        private void moveHeatStoragePumps()
        {

            // These pumps are driven outside the network. They are reset and then only the running
            // module count is set to design flow.
            this.pumps[Pump.AirSourceHeatPump_1].ShutOff();
            this.pumps[Pump.AirSourceHeatPump_2].ShutOff();
            this.pumps[Pump.AirSourceHeatPump_3].ShutOff();
            this.pumps[Pump.AirSourceHeatPump_4].ShutOff();
            this.pumps[Pump.AirSourceHeatPump_5].ShutOff();
            // Same count rule as in Update. For example, an operating number of 2 runs pumps 1 and
            // 2.
            if (4 < this.ahpOperatingNumber)
                this.pumps[Pump.AirSourceHeatPump_5].UpdateState(this.pumps[Pump.AirSourceHeatPump_5].DesignFlowRate);
            if (3 < this.ahpOperatingNumber)
                this.pumps[Pump.AirSourceHeatPump_4].UpdateState(this.pumps[Pump.AirSourceHeatPump_4].DesignFlowRate);
            if (2 < this.ahpOperatingNumber)
                this.pumps[Pump.AirSourceHeatPump_3].UpdateState(this.pumps[Pump.AirSourceHeatPump_3].DesignFlowRate);
            if (1 < this.ahpOperatingNumber)
                this.pumps[Pump.AirSourceHeatPump_2].UpdateState(this.pumps[Pump.AirSourceHeatPump_2].DesignFlowRate);
            if (0 < this.ahpOperatingNumber)
                this.pumps[Pump.AirSourceHeatPump_1].UpdateState(this.pumps[Pump.AirSourceHeatPump_1].DesignFlowRate);
        }

        /// <summary>
        /// 各ポンプの瞬時消費電力・蓄積消費電力の計量
        /// </summary>
        private void updatePumpElectricityMeter()
        {
            // Three totals are kept: secondary pumps combined, the absorption chiller pump, the
            // five module pumps combined, and the heat exchanger pump.
            this.secElecMeter.Update(this.TimeStep,
                this.pumps[Pump.Second_1].GetElectricConsumption() +
                this.pumps[Pump.Second_2].GetElectricConsumption() +
                this.pumps[Pump.Second_3].GetElectricConsumption());
            this.prmElecMeter_AR.Update(this.TimeStep,
                this.pumps[Pump.AbsorptionChiller].GetElectricConsumption());
            this.prmElecMeter_AHP.Update(this.TimeStep,
                this.pumps[Pump.AirSourceHeatPump_1].GetElectricConsumption() +
                this.pumps[Pump.AirSourceHeatPump_2].GetElectricConsumption() +
                this.pumps[Pump.AirSourceHeatPump_3].GetElectricConsumption() +
                this.pumps[Pump.AirSourceHeatPump_4].GetElectricConsumption() +
                this.pumps[Pump.AirSourceHeatPump_5].GetElectricConsumption());
            this.prmElecMeter_HEX.Update(this.TimeStep,
                this.pumps[Pump.HeatExchanger].GetElectricConsumption());
        }

        #region リフトとコイル位置に応じて
        /// <summary>
        /// 弁を動かす
        /// </summary>
        /// <param name="floorNumber"></param>
        /// <param name="coilNumber"></param>
        /// <param name="lift"></param>
        public void SetRegulatorLift(int floorNumber, int coilNumber, double lift)
        {
            // Sets only the target, clamped to [0, 1]: 1.3 becomes 1 and -0.2 becomes 0. The valve
            // itself moves there in updateLifts.
            this.vlvLifts[floorNumber][coilNumber] = Math.Max(0, Math.Min(1, lift));
        }

        /// <summary>
        /// 弁の開閉度を得る
        /// </summary>
        /// <param name="floorNumber"></param>
        /// <param name="coilNumber"></param>
        /// <returns></returns>
        public double GetRegulatorLift(int floorNumber, int coilNumber)
        {
            return this.vlvLifts[floorNumber][coilNumber];
        }

        /// <summary>
        /// 弁のリフトを更新
        /// </summary>
        /// <param name="timeStep"></param>
        private void updateLifts(double timeStep)
        {
            // At most timeStep/120 of full travel per call. A 60 s step gives 0.5.
            double changeLimit = 1 / VLV_CHANGE_LIMIT * timeStep;
            for (int i = 0; i < 7; i++)
            {
                for (int j = 0; j < this.vlvLifts[i].Length; j++)
                {
                    // This is the gap between the target from SetRegulatorLift and the lift the
                    // regulator actually has.
                    double liftDelta = this.vlvLifts[i][j] - this.regs[i][j].Lift;
                    if (double.IsNaN(liftDelta))
                    {
                        Console.WriteLine("debgA " + this.vlvLifts[i][j] + ", " + this.regs[i][j].Lift);
                    }
                    // Gaps smaller than the limit close in a single step. Larger gaps move by
                    // exactly the limit in the gap's direction.
                    if (Math.Abs(liftDelta) < changeLimit) this.regs[i][j].Lift = this.vlvLifts[i][j];
                    else this.regs[i][j].Lift += Math.Sign(liftDelta) * changeLimit;
                }
            }
        }
        #endregion

        #region 流量
        public double GetWaterFlow(int floorNumber, int coilNumber)
        {
            // Values come from the last Update: zero after a full shutdown, and unchanged when the
            // solve failed.
            return this.flows[floorNumber][coilNumber];
        }

        // ポンプの起停運転
        public void ShutOffPump()
        {
            // Covers both primary and secondary pumps. The constructor relies on it to start with
            // everything stopped.
            foreach (Pump value in Enum.GetValues(typeof(Pump))) this.pumps[value].ShutOff();
        }
        public void ShutOffPump(Pump pump)
        {
            this.pumps[pump].ShutOff();
        }
        public void ShutOffAHPPumps()
        {
            this.pumps[Pump.AirSourceHeatPump_1].ShutOff();
            this.pumps[Pump.AirSourceHeatPump_2].ShutOff();
            this.pumps[Pump.AirSourceHeatPump_3].ShutOff();
            this.pumps[Pump.AirSourceHeatPump_4].ShutOff();
            this.pumps[Pump.AirSourceHeatPump_5].ShutOff();
        }
        public void MovePump(Pump pump)
        {
            // Only clears the stopped flag. The speed used is still the one that
            // updateRotaionRatio holds.
            this.pumps[pump].IsShutOff = false;
        }
        public void MoveAHPPumps()
        {
            this.pumps[Pump.AirSourceHeatPump_1].IsShutOff = false;
            this.pumps[Pump.AirSourceHeatPump_2].IsShutOff = false;
            this.pumps[Pump.AirSourceHeatPump_3].IsShutOff = false;
            this.pumps[Pump.AirSourceHeatPump_4].IsShutOff = false;
            this.pumps[Pump.AirSourceHeatPump_5].IsShutOff = false;
        }

        public ImmutableCentrifugalPump GetPump(Pump pump)
        {
            return this.pumps[pump];
        }
        #endregion

        #region ポンプの回転率
        public void SetPumpRotationRatio(Pump pump, double rotationRatio)
        {
            // Stores a target clamped to [minimum, 1], so 0.2 becomes 0.5. The pump reaches it
            // gradually during Update.
            this.rotationRatios[pump] = Math.Min(1, Math.Max(this.pumps[pump].MinimumRotationRatio, rotationRatio));
        }

        public double GetPumpRotationRatio(Pump pump)
        {
            // Returns the actual current ratio, which can lag behind the target set with
            // SetPumpRotationRatio.
            return this.pumps[pump].RotationRatio;
        }

        // 回転率を変化率の制限内で目標値に近づける
        private void updateRotaionRatio(double timeStep)
        {
            foreach (Pump pump in this.pumps.Keys)
            {
                var mac = this.pumps[pump];
                var rr = this.rotationRatios[pump];
                if (mac.RotationRatio != rr)
                {
                    var lowerlimit = mac.MinimumRotationRatio;
                    // Example: minimum 0.5 and a 60 s step give 0.1 per step, so going from 1 to a
                    // target of 0.6 takes four Update calls.
                    var changeLimit = (1 - lowerlimit) / (RR_CHANGE_LIMIT) * timeStep;
                    var rrDelta = rr - mac.RotationRatio;
                    // Every key has a target because initPump seeds rotationRatios for each pump.
                    // A missing key would make the dictionary indexer throw.
                    if (Math.Abs(rrDelta) < changeLimit) mac.RotationRatio = rr;
                    else mac.RotationRatio += Math.Sign(rrDelta) * changeLimit;
                }
            }
        }
        #endregion
        #endregion

        #region プライベート関数

        private void initResistances()
        {
            double[] hc, og, vc;
            // The two branches share one layout and differ only in design flows. hc lists floor
            // 0's seven coils, og the six coils of floors 1 to 5, and vc floor 6.
            if (this.isChilledWaterNetwork)
            {
                hc = new double[] { 0.000545, 0.000522, 0.000495, 0.000367, 0.00102, 0.00017, 0.00017 };
                og = new double[] { 0.000986, 0.000898, 0.00081, 0.000824, 0.00017, 0.00017 };
                vc = new double[] { 0.00107, 0.00107, 0.000864, 0.000984, 0.00017, 0.00017 };

                var pipes = new double[] { 0.0269, 0.0226, 0.0187, 0.0149, 0.011, 0.00714, 0.00328 };
                for (int i = 0; i < 7; ++i)
                {
                    this.regs[0][i] = new Regulator(hc[i], 5, RANGE_ABILITY, LINEAR_WEIGHT);
                    // Example: hc[0] = 0.000545 gives 137/2.97e-7 ≈ 4.61e8, so the coil drops 137
                    // at that flow.
                    this.coilRs[0][i] = 137 / Math.Pow(hc[i], 2);
                }
                for (int f = 1; f < 6; ++f)
                {
                    for (int i = 0; i < 6; ++i)
                    {
                        this.regs[f][i] = new Regulator(og[i], 5, RANGE_ABILITY, LINEAR_WEIGHT);
                        this.coilRs[f][i] = 137 / Math.Pow(og[i], 2);
                    }
                }
                for (int i = 0; i < 6; ++i)
                {
                    this.regs[6][i] = new Regulator(vc[i], 5, RANGE_ABILITY, LINEAR_WEIGHT);
                    this.coilRs[6][i] = 137 / Math.Pow(vc[i], 2);
                }
                // Every coil valve is marked as able to close fully. This can make a branch's
                // conductance zero, which the resistance sum in Update handles.
                for (int i = 0; i < this.regs.Length; ++i)
                {
                    for (int j = 0; j < this.regs[i].Length; j++)
                        this.regs[i][j].IsTotallyClosable = true;
                }
                // pipes[0], the largest value, is assigned to segment 6 next to the headers and
                // weighted by 30 instead of 4. For example, 30/0.0269² ≈ 4.15e4.
                this.pipeRs[6] = 30 / Math.Pow(pipes[0], 2);
                this.pipeRs[5] = 4 / Math.Pow(pipes[1], 2);
                this.pipeRs[4] = 4 / Math.Pow(pipes[2], 2);
                this.pipeRs[3] = 4 / Math.Pow(pipes[3], 2);
                this.pipeRs[2] = 4 / Math.Pow(pipes[4], 2);
                this.pipeRs[1] = 4 / Math.Pow(pipes[5], 2);
                this.pipeRs[0] = 4 / Math.Pow(pipes[6], 2);
            }
            else
            {
                hc = new double[] { 0.000295, 0.000121, 0.000246, 0.000085, 0.000748, 0.00017, 0.00017 };
                og = new double[] { 0.000590, 0.000328, 0.000432, 0.000301, 0.00017, 0.00017 };
                vc = new double[] { 0.000688, 0.000491, 0.000504, 0.00045, 0.00017, 0.00017 };

                var pipes = new double[] { 0.0143, 0.0118, 0.0098, 0.00781, 0.00582, 0.00383, 0.00184 };

                for (int i = 0; i < 7; ++i)
                {
                    this.regs[0][i] = new Regulator(hc[i], 5, RANGE_ABILITY, LINEAR_WEIGHT);
                    this.coilRs[0][i] = 137 / Math.Pow(hc[i], 2);
                }
                for (int f = 1; f < 6; ++f)
                {
                    for (int i = 0; i < 6; ++i)
                    {
                        this.regs[f][i] = new Regulator(og[i], 5, RANGE_ABILITY, LINEAR_WEIGHT);
                        this.coilRs[f][i] = 137 / Math.Pow(og[i], 2);
                    }
                }
                for (int i = 0; i < 6; ++i)
                {
                    this.regs[6][i] = new Regulator(vc[i], 5, RANGE_ABILITY, LINEAR_WEIGHT);
                    this.coilRs[6][i] = 137 / Math.Pow(vc[i], 2);
                }
                for (int i = 0; i < this.regs.Length; ++i)
                {
                    for (int j = 0; j < this.regs[i].Length; j++)
                        this.regs[i][j].IsTotallyClosable = true;
                }
                this.pipeRs[6] = 30 / Math.Pow(pipes[0], 2);
                this.pipeRs[5] = 4 / Math.Pow(pipes[1], 2);
                this.pipeRs[4] = 4 / Math.Pow(pipes[2], 2);
                this.pipeRs[3] = 4 / Math.Pow(pipes[3], 2);
                this.pipeRs[2] = 4 / Math.Pow(pipes[4], 2);
                this.pipeRs[1] = 4 / Math.Pow(pipes[5], 2);
                this.pipeRs[0] = 4 / Math.Pow(pipes[6], 2);
            }
        }

        private void initPump()
        {
            pumps[Pump.AbsorptionChiller] = new CentrifugalPump(160, 0.0158, 150, 0.0158, CentrifugalPump.ControlMethod.Constant, 0);
            pumps[Pump.AirSourceHeatPump_1] = new CentrifugalPump(160, 0.00254, 150, 0.00254, CentrifugalPump.ControlMethod.Constant, 0);
            pumps[Pump.AirSourceHeatPump_2] = new CentrifugalPump(160, 0.00254, 150, 0.00254, CentrifugalPump.ControlMethod.Constant, 0);
            pumps[Pump.AirSourceHeatPump_3] = new CentrifugalPump(160, 0.00254, 150, 0.00254, CentrifugalPump.ControlMethod.Constant, 0);
            pumps[Pump.AirSourceHeatPump_4] = new CentrifugalPump(160, 0.00254, 150, 0.00254, CentrifugalPump.ControlMethod.Constant, 0);
            pumps[Pump.AirSourceHeatPump_5] = new CentrifugalPump(160, 0.00254, 150, 0.00254, CentrifugalPump.ControlMethod.Constant, 0);
            pumps[Pump.HeatExchanger] = new CentrifugalPump(160, 0.0102, 150, 0.0102, CentrifugalPump.ControlMethod.Constant, 0);

            double secondDesign;
            // Converts the given per-minute design flow to per-second, so 0.647/60 ≈ 0.0108.
            if (this.isChilledWaterNetwork) secondDesign = 0.647 / 60;
            else secondDesign = 0.419 / 60;
            pumps[Pump.Second_1] = new CentrifugalPump(260, secondDesign, 250, secondDesign, CentrifugalPump.ControlMethod.Constant, 0);
            pumps[Pump.Second_2] = new CentrifugalPump(260, secondDesign, 250, secondDesign, CentrifugalPump.ControlMethod.Constant, 0);
            pumps[Pump.Second_3] = new CentrifugalPump(260, secondDesign, 250, secondDesign, CentrifugalPump.ControlMethod.Constant, 0);
            // Seeds each pump's target ratio at 1 so that updateRotaionRatio finds a key for every
            // pump.
            foreach (var p in this.pumps.Keys)
            {
                this.pumps[p].MinimumRotationRatio = PUMP_MIN_ROTATION_RATIO;
                this.rotationRatios.Add(p, 1);
            }
        }

        private void initNetwork()
        {
            // One network per instance. Update reshapes the solve only through pump states, valve
            // lifts and sResist.Resistance.
            this.cNet = new CircuitNetwork();
            this.cNet.ErrorTolerance = 1.0 / 6000;
            this.cNet.CollectionTolerance = 1e-3;

            this.sHead1 = this.cNet.AddNode(); // 送り主管１
            this.sHead2 = this.cNet.AddNode(); // 送り主管２
            this.rHead = this.cNet.AddNode();  // 還り主管
            for (int i = 0; i < 7; ++i)
                this.hsNodes[i] = this.cNet.AddNode();
            // The return header is the reference pressure node, and the pressures that Update
            // reads from sHead2 and rHead are relative to it.
            this.cNet.SetBasePressure(this.rHead, 300);

            // 熱源側の配管
            this.hsBranches[0] = new SimpleCircuitBranch(0.0158, 150);
            // Each heat-source branch is sized with the same first two values as its pump in
            // initPump.
            this.hsBranches[1] = new SimpleCircuitBranch(0.0102, 150);
            for (int i = 2; i < 7; ++i)
                this.hsBranches[i] = new SimpleCircuitBranch(0.00254, 150);

            // 熱源系ポンプと配管の配置
            this.cNet.ConnectNode(this.pumps[Pump.AbsorptionChiller], this.rHead, this.hsNodes[0]);
            // Each primary path runs from the return header through its pump to its own node, then
            // through its branch into supply header 1. This puts all seven in parallel.
            this.cNet.ConnectNode(this.hsBranches[0], this.hsNodes[0], this.sHead1);
            this.cNet.ConnectNode(this.pumps[Pump.HeatExchanger], this.rHead, this.hsNodes[1]);
            this.cNet.ConnectNode(this.hsBranches[1], this.hsNodes[1], this.sHead1);
            this.cNet.ConnectNode(this.pumps[Pump.AirSourceHeatPump_1], this.rHead, this.hsNodes[2]);
            this.cNet.ConnectNode(this.hsBranches[2], this.hsNodes[2], this.sHead1);
            this.cNet.ConnectNode(this.pumps[Pump.AirSourceHeatPump_2], this.rHead, this.hsNodes[3]);
            this.cNet.ConnectNode(this.hsBranches[3], this.hsNodes[3], this.sHead1);
            this.cNet.ConnectNode(this.pumps[Pump.AirSourceHeatPump_3], this.rHead, this.hsNodes[4]);
            this.cNet.ConnectNode(this.hsBranches[4], this.hsNodes[4], this.sHead1);
            this.cNet.ConnectNode(this.pumps[Pump.AirSourceHeatPump_4], this.rHead, this.hsNodes[5]);
            this.cNet.ConnectNode(this.hsBranches[5], this.hsNodes[5], this.sHead1);
            this.cNet.ConnectNode(this.pumps[Pump.AirSourceHeatPump_5], this.rHead, this.hsNodes[6]);
            this.cNet.ConnectNode(this.hsBranches[6], this.hsNodes[6], this.sHead1);

            // 送り主管・バイパスラインの配置
            this.SRBypass.Lift = 0.1;
            // Connects supply header 2 back to supply header 1, in parallel with the secondary
            // pumps.
            this.cNet.ConnectNode(this.SSBypass, this.sHead2, this.sHead1); // 送り主管間バイパス
            // The bypass starts at lift 0.1 and can be changed later only through
            // SupplyReturnHeaderBypassLift.
            this.cNet.ConnectNode(this.SRBypass, this.sHead1, this.rHead);  // 送り還り主管間バイパス

            // 送り主管側の二次ポンプの配置
            this.cNet.ConnectNode(this.pumps[Pump.Second_1], this.sHead1, this.sHead2);
            // The three secondary pumps run in parallel from supply header 1 to supply header 2.
            this.cNet.ConnectNode(this.pumps[Pump.Second_2], this.sHead1, this.sHead2);
            this.cNet.ConnectNode(this.pumps[Pump.Second_3], this.sHead1, this.sHead2);
            // The whole secondary side is this one branch, and Update rebuilds its resistance
            // before each solve.
            this.cNet.ConnectNode(this.sResist, this.sHead2, this.rHead);
        }

        #endregion
    }
}
