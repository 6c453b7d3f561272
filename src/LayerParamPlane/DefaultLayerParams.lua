-- 默认图层参数模板：OneLayerParam 是每个图层的参数，GlobalParam 是全局参数。
-- 布尔值写 true/false，数值直接写，文本用 [[ ]] 包裹。
-- Punch[n].PunchMethod：0 常规穿孔，1 渐进穿孔，2 变频穿孔；NoFeelPunch.Type：0 标准，1 快速。
-- Gas、CoolantGas、LaserOffGasOnGas 是系统参数文件（.pmtz）中气体的 GasIndex。
-- FP_Str/FF_Str 是速度映射曲线的点 {X,Y}（百分比），SmoothType 是拟合方式：0 线性，1 二次，2 非线性。
return {
	OneLayerParam = {
		Enabled = true,
		IsUsed = false,
		Name = [[]],
		Index = 0,
		CutFilmEnabled = false,
		HighSpeedMicroJoinEnabled = false,
		UseThickTechnic = false,
		CoolantDelay = 0,
		CoolantGas = 0,
		Nozzle = { Diameter = 1.5 },
		Cut = { Gas = 0, Pressure = 10 },
		Arris = { Pressure = 10 },
		NoFeelPunch = { Enabled = false, Type = 0, Height = 5, LastPunchType = 1 },
		Punch = {
			Type = 1,
			PrePunchEnabled = false,
			Remark = [[]],
			[0] = {
				PunchMethod = 0, IncrementalSpeed = 0, Height = 5, FocusPos = 0, Frequency = 5000,
				StartFrequency = 5000, EndFrequency = 5000, DutyCycle = 100, StartDutyCycle = 100, EndDutyCycle = 100,
				VariableFrequencyTime = 0, Power = 1000, Gas = 0, Pressure = 10, Delay = 500,
				LaserOffGasOn = false, LaserOffGasOnHeight = 0, LaserOffGasOnGas = 0, LaserOffGasOnDelay = 0, LaserOffGasOnPressure = 0,
			},
			[1] = {
				PunchMethod = 1, IncrementalSpeed = 0, Height = 5, FocusPos = 0, Frequency = 5000,
				StartFrequency = 5000, EndFrequency = 5000, DutyCycle = 100, StartDutyCycle = 100, EndDutyCycle = 100,
				VariableFrequencyTime = 0, Power = 2000, Gas = 0, Pressure = 10, Delay = 500,
				LaserOffGasOn = false, LaserOffGasOnHeight = 0, LaserOffGasOnGas = 0, LaserOffGasOnDelay = 0, LaserOffGasOnPressure = 0,
			},
			[2] = {
				PunchMethod = 2, IncrementalSpeed = 0, Height = 5, FocusPos = 0, Frequency = 5000,
				StartFrequency = 5000, EndFrequency = 5000, DutyCycle = 100, StartDutyCycle = 100, EndDutyCycle = 100,
				VariableFrequencyTime = 0, Power = 3000, Gas = 0, Pressure = 10, Delay = 500,
				LaserOffGasOn = false, LaserOffGasOnHeight = 0, LaserOffGasOnGas = 0, LaserOffGasOnDelay = 0, LaserOffGasOnPressure = 0,
			},
			[3] = {
				PunchMethod = 0, IncrementalSpeed = 0, Height = 5, FocusPos = 0, Frequency = 5000,
				StartFrequency = 5000, EndFrequency = 5000, DutyCycle = 100, StartDutyCycle = 100, EndDutyCycle = 100,
				VariableFrequencyTime = 0, Power = 3000, Gas = 0, Pressure = 10, Delay = 500,
				LaserOffGasOn = false, LaserOffGasOnHeight = 0, LaserOffGasOnGas = 0, LaserOffGasOnDelay = 0, LaserOffGasOnPressure = 0,
			},
			[4] = {
				PunchMethod = 0, IncrementalSpeed = 0, Height = 5, FocusPos = 0, Frequency = 5000,
				StartFrequency = 5000, EndFrequency = 5000, DutyCycle = 100, StartDutyCycle = 100, EndDutyCycle = 100,
				VariableFrequencyTime = 0, Power = 3000, Gas = 0, Pressure = 10, Delay = 500,
				LaserOffGasOn = false, LaserOffGasOnHeight = 0, LaserOffGasOnGas = 0, LaserOffGasOnDelay = 0, LaserOffGasOnPressure = 0,
			},
		},
		SlowlyStartup = {
			Enabled = false, AccurateAdjustEnabled = false, Distance = 1, Speed = 10,
			Power = 50, Frequency = 5000, DutyCycle = 100, Pressure = 10,
		},
		SlowlyStop = {
			Enabled = false, AccurateAdjustEnabled = false, Distance = 1, Speed = 10,
			Power = 50, Frequency = 5000, DutyCycle = 100, Pressure = 10,
		},
		FPMap = { FP_Str = [[{{0,0},{100,100}}]], SmoothType = 0 },
		FFMap = { FF_Str = [[{{0,0},{100,100}}]], SmoothType = 0 },
		Remark = [[]],
		TechnicRemarks = {
			Material = [[]], Jet = [[]], JetSize = [[]], LaserPower = [[]],
			Gas = [[]], MaterialThickness = [[]], CutType = [[]], UserDefine = [[]],
		},
	},
	GlobalParam = {
		Enabled = true,
		IsUsed = true,
		Name = [[]],
		Index = 0,
		Version = 2.0,
		CutFilmType = 1,
		Punch = { PrePunchEnabled = false },
		ThickTechnic = { SuppressEnable = false, CptAdjustEnable = false },
		FPMap = { FP_Str = [[{{0,0},{100,100}}]], SmoothType = 0 },
		FFMap = { FF_Str = [[{{0,0},{100,100}}]], SmoothType = 0 },
		Remark = [[]],
		TechnicRemarks = {
			Material = [[]], Jet = [[]], JetSize = [[]], LaserPower = [[]],
			Gas = [[]], MaterialThickness = [[]], CutType = [[]], UserDefine = [[]],
		},
	},
}
